using Weltezo.Acw.Titan.Entities;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// A Handle to a specific Fixture in a Playback Cue.
    /// </summary>
    public class PlaybackCueFixtureHandle : Handle, ITitanItemHandle<PlaybackCueFixtureKey>
    {
        /// <summary>
        /// A private field containing the name of this handle type.
        /// </summary>
        private const string handleName = "PlaybackFixture";

        /// <summary>
        /// The ID of the fixture this handle refers to.
        /// </summary>        
        protected int fixtureId;
        /// <summary>
        /// The ID of the cue this handle refers to.
        /// </summary>        
        protected int cueId;

        /// <summary>
        /// Protected constructor used by derived handles.
        /// </summary>
        protected PlaybackCueFixtureHandle()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackCueFixtureHandle"/> class.
        /// </summary>
        /// <param name="cueId">The ID of the cue this handle refers to.</param>
        /// <param name="fixtureId">The ID of the fixture this handle refers to.</param>
        public PlaybackCueFixtureHandle(int cueId, int fixtureId)
        {
            // The argument order is cue first, then fixture, which is the same order the TitanId
            // key uses.
            this.cueId = cueId;
            this.fixtureId = fixtureId;

            // Handles made through the public constructor start in the "Unassigned" group.
            Group = "Unassigned";
        }

        /// <summary>
        /// Gets the ID of the fixture this handle refers to.
        /// </summary>
        /// <value>The fixture ID.</value>
        public int FixtureId { get { return fixtureId; } }
        /// <summary>
        /// Gets the ID of the cue this handle refers to.
        /// </summary>
        /// <value>The cue ID.</value>
        public int CueId { get { return cueId; } }

        /// <summary>
        /// Returns the Playback Cue Fixture State Information associated with this handle.
        /// </summary>
        /// <value>The playback cue fixture state information.</value>
        public PlaybackCueFixtureStateInfo Info { get { return base.Info as PlaybackCueFixtureStateInfo; } }

        /// <summary>
        /// Gets the value of the the handle name as parsed by Titan.
        /// </summary>
        /// <value>The name of the handle.</value>
        public override string HandleName { get { return handleName; } }

        /// <summary>
        /// Builds this Handle's path, appending the handle name to the existing path provided by its base Handle class.
        /// </summary>
        /// <returns>The path to this control.</returns>
        protected override string BuildHandlePath()
        {
            // This appends "PlaybackFixture" to the path returned by Handle.
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        #region TitanItem<PlaybackCueFixtureKey> Members

        /// <summary>
        /// Gets the Playback Cue Fixture ID for this Handle
        /// </summary>
        /// <value>The Playback Cue Fixture ID.</value>
        public PlaybackCueFixtureKey TitanId { get { return new PlaybackCueFixtureKey(CueId, FixtureId); } }

        #endregion
    }
}
