/*
 * A concrete cue editor that passes the fixture and playback controllers and the shared cue
 * fixture selection to its base and keeps a root namespace string. Its registration and refresh
 * overrides are both empty.
 */
namespace Weltezo.Titan.Controllers
{
    using System.ComponentModel;

    using Weltezo.Menus;
    using Weltezo.Personality;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Editor;
    using Weltezo.Titan.Controllers.Editor.Selection;
    using Weltezo.Acw.Titan;

    public class CueEditor : CueEditorItem
    {
        private string rootNamespace = string.Empty;
        #region Constructors

        public CueEditor(string rootNamespace, FixtureController fixtures, PlaybackController playbacks, CueFixtureSelectionEditor selection) :
            base(fixtures, playbacks, selection)
        {
            this.rootNamespace = rootNamespace;
            // Registration runs before the refresh, as in the palette editor. Since both overrides
            // are empty, construction only stores state.
            this.RegisterInterfaces();

            this.RefreshProperties();
        }
        #endregion

        #region Methods
        public override void RegisterInterfaces()
        {
        }

        protected override void RefreshProperties()
        { }
        #endregion
    }
}
