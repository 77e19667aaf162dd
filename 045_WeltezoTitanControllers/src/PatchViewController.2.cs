/*
 * Keeps the patch view's state in menu provider properties so menus can read and change it by
 * name. The constructor stores the fixture, editor and handle controllers, registers each property
 * name and one event, then calls Reset, which writes defaults through RefreshProperties. Most
 * public properties are thin wrappers that read and write the provider by string key, while
 * FixtureCells and ShowParkedAddress read attributed MenuProperty fields instead. Registration
 * comes before Reset so the keys being written already exist.
 */
using System;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Menus;
using System.Xml.Serialization;
using Weltezo.Titan.Controllers;
using Weltezo.Personality.HoistSupport.FixtureManager;
using Weltezo.General.Personality.HoistSupport.ItemManager;




namespace Weltezo.Titan.Controllers
{
    [MenuProvider("PatchView.Controller")]
    public class PatchViewController : Controller
    {

        


        /// <summary>
        /// Starts as SuperFixtures; RefreshProperties does not touch it, so Reset leaves its
        /// current value in place.
        /// </summary>
        [MenuProperty("FixtureCells",false)]
        readonly MenuProperty<SubFixtureMode> fixtureCells = new MenuProperty<SubFixtureMode>(SubFixtureMode.SuperFixtures);
        /// <summary>
        /// Starts false and, like fixtureCells, keeps its value across Reset.
        /// </summary>
        [MenuProperty("ShowParkedAddress", false)]
        readonly MenuProperty<Boolean> showParkedAddress  = new MenuProperty<Boolean>(false);
   

        public enum ColumnNames
        {
            FixtureHandle,
            DMX ,
            UserNumber,
            Legend,
            FixtureName,
            Frozen
        }


        public enum EditMode
        {
            Search,
            Edit,
            EditActive
        }

        public enum SubFixtureMode
        {
            FixtureCells,
            SuperFixtures
        }

        Weltezo.Titan.Controllers.Handles.HandleController handleController;

        FixtureController fixtureController ;
        EditorController editorController;

        
       

        /// <summary>
        /// Stores the controllers before registering and resetting, because RefreshProperties
        /// publishes the fixture and editor controllers as provider properties.
        /// </summary>
        public PatchViewController(Weltezo.Titan.Controllers.Handles.HandleController handleController , FixtureController fixtureController,  EditorController editorController )
        {
            this.handleController = handleController;
            this.fixtureController = fixtureController;
            this.editorController = editorController;

            RegisterInterfaces();

            Reset();
        }

        #region Setup and Registration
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
          
            
            

     
            // Registers this instance's own members under the PatchView.Controller prefix, next to
            // the keys registered one by one above.
            Provider.RegisterProperties(this, "PatchView.Controller");


            // Builds one key per ColumnNames member, e.g. FixtureHandle gives
            // PatchView.Columns.FixtureHandle, six keys in all; a new enum member gets its key
            // here and its default in RefreshProperties with no other change.
            foreach (String s in Enum.GetNames(typeof(ColumnNames)))
            {
                String sPropertyName = "PatchView.Columns." + s;
                Provider.RegisterProperty(sPropertyName);
            }

            Provider.RegisterEvent("PatchView.RepatchConflict");


        }


        /// <summary>
        /// Writes the defaults in one pass: the two controllers, empty filter and error text,
        /// sorting by FixtureHandle, Edit mode, a LastSelectedFixtureId of -1 and a true flag for
        /// each column.
        /// </summary>
        protected override void RefreshProperties()
        {
            Provider.SetProperty("PatchView.Controller.Editor", editorController);
            Provider.SetProperty("PatchView.Controller.Fixtures", fixtureController);
           

            FilterText = "";
            SortColumn = ColumnNames.FixtureHandle;
            EditingMode = EditMode.Edit;
            ErrorText = "";
            LastSelectedFixtureId = -1;

            // Set the default columns to show/hide
            foreach (String s in Enum.GetNames(typeof(ColumnNames)))
            {
                String sPropertyName = "PatchView.Columns." + s;
                Provider.SetProperty(sPropertyName, true);
            }

        }



        #endregion

       

        #region Miscellaneous Menu Properties 
        public string FilterText
        {
            get { return Provider.GetPropertyString("PatchView.FilterText"); }
            set { Provider.SetProperty("PatchView.FilterText", value); }
        }


        public SubFixtureMode FixtureCells
        {
            get { return fixtureCells.Value; }
            set { fixtureCells.Value = value; }
        }

        public ColumnNames SortColumn
        {
            // Unboxes the stored object straight to ColumnNames, so the key must hold a
            // ColumnNames value; any other boxed type throws InvalidCastException.
            // RefreshProperties seeds it, so the first read after construction succeeds.
            get { return (ColumnNames) Provider.GetPropertyValue(("PatchView.SortColumn")); }
            set { Provider.SetProperty("PatchView.SortColumn", value); }
        }

        public EditMode EditingMode
        {
            // Same unboxing rule as SortColumn; seeded with Edit by RefreshProperties.
            get { return (EditMode)Provider.GetPropertyValue(("PatchView.EditMode")); }
            set { Provider.SetProperty("PatchView.EditMode", value); }
        }


        public string ErrorText
        {
            get { return Provider.GetPropertyString("PatchView.ErrorText"); }
            set { Provider.SetProperty("PatchView.ErrorText", value); }
        }

        public int LastSelectedFixtureId
        {
            get { return Provider.GetPropertyInteger("PatchView.LastSelectedFixtureId"); }
            set { Provider.SetProperty("PatchView.LastSelectedFixtureId", value); }
        } 



        public bool ShowParkedAddress
        {
            get { return showParkedAddress.Value; }
            set { showParkedAddress.Value = value; }
        }

      

        #endregion


        #region XML Serializable


        /// <summary>
        /// Name of the XML node this controller is written under.
        /// </summary>
        public override String XmlNodeName
        {
            get
            {
                return "PatchViewController";
            }
        }

        #endregion

        #region Misc methods

        /// <summary>
        /// Reapplies only the provider defaults; the two MenuProperty fields keep whatever values
        /// they hold.
        /// </summary>
        public override void Reset()
        {
            RefreshProperties();
        }

      
        #endregion


      
    }
}
