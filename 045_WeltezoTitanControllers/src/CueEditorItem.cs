/*
 * Abstract base for cue editors. It keeps the playback controller and a cue fixture selection
 * editor next to the fixture controller held by its base, and it exposes the session by reading it
 * through the playback controller each time it is accessed.
 */
namespace Weltezo.Titan.Controllers
{
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Editor;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Session;

    public abstract class CueEditorItem : EditorItem
    {
        protected PlaybackController playbackController;

        public CueEditorItem(FixtureController fixtures, PlaybackController playbacks, CueFixtureSelectionEditor selection)
            : base(fixtures)
        {
            this.playbackController = playbacks;

            this.CueFixtureSelection = selection;
        }

        public PlaybackController Playbacks => this.playbackController;

        #region Cue Fixture Selection
        public CueFixtureSelectionEditor CueFixtureSelection { get; set; }
        #endregion

        #region ITitanSession Session

        /// <summary>
        /// Retuns the current connection
        /// </summary>
        /// <value>The current connection</value>
        public ITitanSession Session
        {
            // Nothing is cached here: each read goes through Playbacks, so the result is whatever
            // session that controller holds at the moment of the call.
            get { return this.Playbacks.Session; }
        }

        #endregion
    }
}
