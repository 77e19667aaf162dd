/*
 * Identifies a fixture within a playback cue by a pair of ids. Unlike the titan item handles, it
 * derives from Handle directly and builds its composite PlaybackCueFixtureKey from cueId and
 * fixtureId each time TitanId is read.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PlaybackCueFixtureHandle : Handle, ITitanItemHandle<PlaybackCueFixtureKey>
    {
        protected int fixtureId;
        protected int cueId;
        private const string handleName = "PlaybackFixture";

        protected PlaybackCueFixtureHandle()
        {
        }

        /// <summary>
        /// Uses the parameterless base constructor and puts the handle in the "Unassigned" group.
        /// </summary>
        public PlaybackCueFixtureHandle(int cueId, int fixtureId)
        {
            this.cueId = cueId;
            this.fixtureId = fixtureId;
            Group = "Unassigned";
        }

        public PlaybackCueFixtureHandle(PlaybackCueFixtureHandle handle) : base(handle)
        {
            cueId = handle.CueId;
            fixtureId = handle.FixtureId;
        }

        /// <summary>
        /// Neither id is assigned here, so both stay 0 unless a subclass sets the protected fields.
        /// </summary>
        public PlaybackCueFixtureHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public int FixtureId
        {
            get
            {
                return fixtureId;
            }
        }

        public int CueId
        {
            get
            {
                return cueId;
            }
        }

        public new PlaybackCueFixtureStateInfo Info
        {
            get
            {
                return base.Info as PlaybackCueFixtureStateInfo;
            }
        }

        public override string HandleName => handleName;

        protected override string BuildHandlePath()
        {
            return $@"{base.BuildHandlePath()}.{handleName}";
        }

        /// <summary>
        /// A new key is built on each read, so it reflects the current field values.
        /// </summary>
        public PlaybackCueFixtureKey TitanId
        {
            get
            {
                return new PlaybackCueFixtureKey(CueId, FixtureId);
            }
        }
    }
}
