/*
 * Keeps the root namespace passed in, hands the fixture, playback and selection controllers to the
 * CueEditorItem base, then runs the interface-registration and property-refresh hooks, which do
 * nothing here.
 */
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Editor;

using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers
{
    public class CueEditor : CueEditorItem
    {
        #region Private Members

        private string rootNamespace = string.Empty;

        #endregion

        public CueEditor(string rootNamespace, FixtureController fixtures, PlaybackController playbacks,
            CueFixtureSelectionEditor selection)
            : base(fixtures, playbacks, selection)
        {

            this.rootNamespace = rootNamespace;

            // The base constructor has already run by this point; since both overrides below are
            // empty, construction only stores the namespace.
            RegisterInterfaces();
            RefreshProperties();
        }

        public override void RegisterInterfaces()
        {

        }

        protected override void RefreshProperties()
        {

        }
    }
}
