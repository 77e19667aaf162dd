using Weltezo.Titan.Controllers.Handles;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Base for editor items. Every clear and reset member defaults to doing nothing, so subclasses
    /// override only what they handle.
    /// </summary>
    public abstract class EditorItem : ActionProviderContainer, IReset
    {
        private FixtureController fixtures;

        public EditorItem(FixtureController fixtures)
        {
            this.fixtures = fixtures;
        }


        #region Properties

        public FixtureController Fixtures
        {
            get { return fixtures; }
        }

        #endregion


        /// <summary>
        /// Default is a no-op, so callers can invoke it on any editor item regardless of what that
        /// item holds.
        /// </summary>
        public virtual void Clear(AcwRecordMask mask, bool presets, bool selected, bool clearAllProgrammers, float fadeTime)
        { }

        public virtual void ClearFixtures(List<FixtureHandle> fixtureHandles, float fadeTime)
        {

        }

        public virtual void Clear(int controlId, bool selected)
        { }

        public virtual void ClearEffects(AcwShapeType mask, bool selected)
        { }

        /// <summary>
        /// Reset anything here!
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// In case some objects need to be alive(or dead:)) when the previous Show has been closed.
        /// E.g.: clean Devices, all Fixtures hidden, ...
        /// </summary>
        public virtual void InitialiseShow()
        {
        }
    }
}
