using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using System;
using System.Linq;

namespace Weltezo.Titan.Controllers
{
    #region Patch View

    /// <summary>
    /// This controller provides the UI for editing the patch, that is dimmer numbers and user numbers. The view is edited in a column editor.
    /// </summary>
    [MenuProvider("PatchView.Controller")]
    public class PatchViewController : Controller
    {
        #region Constructors / Destructors

        /// <summary>
        /// Initializes a new instance of the PatchViewController class.
        /// </summary>
        /// <param name="handleController">Controller required for selecting fixtures</param>
        /// <param name="fixtureController">Controller required for updating fixture information</param>
        /// <param name="editorController">An editor controller for the universes window.</param>
        public PatchViewController(HandleController handleController, FixtureController fixtureController, EditorController editorController)
        {
            // The fields must be set before Reset, because RefreshProperties publishes
            // editorController and fixtureController through the provider.
            this.handleController = handleController;
            this.fixtureController = fixtureController;
            this.editorController = editorController;

            // Properties are registered here before Reset writes their starting values.
            RegisterInterfaces();
            Reset();
        }

        #endregion

        #region Enums

        /// <summary>
        /// Determines how to view the sub fixtures in the patch screen
        /// </summary>
        public enum SubFixtureMode
        {
            FixtureCells,
            SuperFixtures
        }
        /// <summary>
        /// The available columns in the fixture show the GUI.
        /// </summary>
        public enum ColumnNames
        {
            FixtureHandle,
            DMX,
            UserNumber,
            Legend,
            FixtureName,
            Frozen,
        }

        /// <summary>
        /// Possible editing modes.
        /// </summary>
        public enum EditMode
        {
            Search,
            Edit,
            EditActive,
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Copy of the HandleController.
        /// </summary>
        private HandleController handleController;

        /// <summary>
        /// Copy of the FixtureController.
        /// </summary>
        private FixtureController fixtureController;

        /// <summary>
        /// Copy of the EditorController.
        /// </summary>
        private EditorController editorController;

        /// <summary>
        /// Whether to view subfixtures as cells or superfixtures
        /// </summary>
        [MenuProperty("FixtureCells", false, MenuAPIVisibility.Nothing)]
        private readonly MenuProperty<SubFixtureMode> fixtureCells = new MenuProperty<SubFixtureMode>(SubFixtureMode.SuperFixtures);

        /// <summary>
        /// Whether to show the parked address instead of the current address in the patch screen
        /// </summary>
        [MenuProperty("ShowParkedAddress", false, MenuAPIVisibility.Nothing)]
        private readonly MenuProperty<bool> showParkedAddress = new MenuProperty<bool>(false);

        #endregion

        #region Menu Properties and Actions

        /// <summary>
        /// Sets or gets the filter string to filter the columns dmx address and user patch on.
        /// </summary>
        public String FilterText
        {
            get { return Provider.GetPropertyString("PatchView.FilterText"); }
            set { Provider.SetProperty("PatchView.FilterText", value); }
        }

        /// <summary>
        /// Sets or gets which fixture cells numbers to show
        /// </summary>
        public SubFixtureMode FixtureCells
        {
            // Held in a menu field rather than a provider key, so Reset leaves this value
            // unchanged.
            get { return fixtureCells.Value; }
            set { fixtureCells.Value = value; }
        }

        /// <summary>
        /// Sets or gets a column to sort by.
        /// </summary>
        public ColumnNames SortColumn
        {
            // The cast needs the stored value to be a ColumnNames, which RefreshProperties
            // supplies at construction.
            get { return (ColumnNames)(Provider.GetPropertyValue("PatchView.SortColumn")); }
            set { Provider.SetProperty("PatchView.SortColumn", value); }
        }

        /// <summary>
        /// Sets or gets the editing mode.
        /// </summary>
        public EditMode EditingMode
        {
            // The cast needs the stored value to be an EditMode, which RefreshProperties supplies
            // at construction.
            get { return (EditMode)(Provider.GetPropertyValue("PatchView.EditMode")); }
            set { Provider.SetProperty("PatchView.EditMode", value); }
        }

        /// <summary>
        /// Sets or gets the text to display in the error label.
        /// </summary>
        public String ErrorText
        {
            get { return Provider.GetPropertyString("PatchView.ErrorText"); }
            set { Provider.SetProperty("PatchView.ErrorText", value); }
        }

        /// <summary>
        /// The fixture id of the last selected cell.
        /// </summary>
        public int LastSelectedFixtureId
        {
            get { return Provider.GetPropertyInteger("PatchView.LastSelectedFixtureId"); }
            set { Provider.SetProperty("PatchView.LastSelectedFixtureId", value); }
        }

        /// <summary>
        /// Whether to show the parked address instead of the current address in the patch screen
        /// </summary>
        public bool ShowParkedAddress
        {
            // Held in a menu field rather than a provider key, so Reset leaves this value
            // unchanged.
            get { return showParkedAddress.Value; }
            set { showParkedAddress.Value = value; }
        }

        #endregion

        #region Serialiser Code

        /// <summary>
        /// The Xml node for this controller.
        /// </summary>
        public override string XmlNodeName
        {
            // This name keys the controller's serialised data, so changing it changes the element
            // name written.
            get { return "PatchViewController"; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Registers interfaces to the PatchViewController.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("PatchView.Controller.Editor");
            Provider.RegisterProperty("PatchView.Controller.Fixtures");
            Provider.RegisterProperty("PatchView.FilterText");
            Provider.RegisterProperty("PatchView.SortColumn");
            Provider.RegisterProperty("PatchView.EditMode");
            Provider.RegisterProperty("PatchView.ErrorText");
            Provider.RegisterProperty("PatchView.LastSelectedFixtureId");
            Provider.RegisterProperty("PatchView.LastDimmerAddressSelected");

            // Register properties from menus:
            Provider.RegisterProperties(this, "PatchView.Controller");

            // One visibility property is made per ColumnNames member, keyed by the member's name,
            // so renaming or adding a member changes or adds a property key.
            foreach (String columnName in Enum.GetNames(typeof(ColumnNames)))
            {
                Provider.RegisterProperty("PatchView.Columns." + columnName);
            }

            Provider.RegisterEvent("PatchView.RepatchConflict");
        }

        /// <summary>
        /// Refreshes interface properties after the user makes a change to the PatchView controller.
        /// </summary>
        protected override void RefreshProperties()
        {
            Provider.SetProperty("PatchView.Controller.Editor", editorController);
            Provider.SetProperty("PatchView.Controller.Fixtures", fixtureController);
            // Every call puts the filter, sort, mode, error text and selection back to their
            // defaults, so calling Reset discards the operator's current settings.
            FilterText = "";
            SortColumn = ColumnNames.FixtureHandle;
            EditingMode = EditMode.Edit;
            ErrorText = "";
            // -1 is the reset value, used instead of any real fixture id.
            LastSelectedFixtureId = -1;

            // Every column flag starts as true; this loop and the one in RegisterInterfaces must
            // cover the same names.
            foreach (String columnName in Enum.GetNames(typeof(ColumnNames)))
            {
                Provider.SetProperty("PatchView.Columns." + columnName, true);
            }
        }

        /// <summary>
        /// Resets this controller to its default state.
        /// </summary>
        public override void Reset()
        {
            RefreshProperties();
        }

        #endregion
    }
    #endregion
}
