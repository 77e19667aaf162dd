/*
 * Base for cue editors: it keeps the playback controller and cue fixture selection given at
 * construction and exposes the session through the playback controller, so subclasses reach all
 * three from one object.
 */
using Weltezo.Menus;
using Weltezo.Acw.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Singletons;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    public abstract class CueEditorItem : EditorItem
    {
        PlaybackController playbackController;

        public CueEditorItem(FixtureController fixtures, PlaybackController playbacks,
            CueFixtureSelectionEditor selection) : base(fixtures)
        {
            playbackController = playbacks;
            this.CueFixtureSelection = selection;
        }

        public PlaybackController Playbacks
        {
            get { return playbackController; }
        }

        public CueFixtureSelectionEditor CueFixtureSelection { get; set; }

        /// <summary>
        /// Read through Playbacks on every access rather than stored, so it reflects whatever
        /// session the playback controller holds at that moment.
        /// </summary>
        public ITitanSession Session
        {
            get { return Playbacks.Session; }
        }
    }
}
