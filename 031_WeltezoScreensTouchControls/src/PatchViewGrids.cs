/*
 * Lets a menu show and change which columns of four data grids are visible, and keeps the choice
 * for three of them as a bit mask. One shared instance is created lazily and registers itself with
 * its ActionProvider. PopulateGrids turns a grid's columns into MenuItems whose highlight mirrors
 * column visibility. Selecting an item toggles the matching column and rebuilds that grid's mask.
 * InitGrids later reapplies each saved mask through SetupGrid, or shows every column while the
 * mask is still -1, and grid work from other threads is marshalled onto the Dispatcher's thread.
 */
using Weltezo.Menus;
using System;
using System.Collections.Generic;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Console;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("PatchViewGrids")]
    [MenuProvider("PatchViewGrids")]

    public sealed class PatchViewGrids:SkinableScreenControl
    {
        #region Vars
        public const string ControlId = "PatchViewGrids";        
        /// <summary>
        /// Backing fields for the grid properties; nothing here creates the grids, so they stay
        /// null until assigned through those properties.
        /// </summary>
        private QuickerDataGrid dataGrid;
        private QuickerDataGrid personalityGrid;
        private QuickerDataGrid rdmGrid;
        private QuickerDataGrid exchangeMappingGrid;
        private QuickerDataGrid curvesGrid;

        /// <summary>
        /// Column-visibility masks with bit i set when column i, in Columns order, is visible; -1
        /// means no choice stored yet, which InitGrids treats as show every column.
        /// </summary>
        private int patchedFixturesValue = -1;
        private int personalityValue = -1;
        private int rdmValue = -1;

        /// <summary>
        /// Lazily created singleton; the Instance getter takes padlock on every read, so the null
        /// check and construction happen as one step and only one instance is built.
        /// </summary>
        private static volatile PatchViewGrids instance = null;
        private static readonly object padlock = new object();

        private ActionProvider actionProvider;
        #endregion

        #region Constructors
        /// <summary>
        /// Private so instances come only from Instance; the object registers itself with a fresh
        /// ActionProvider before Instance returns it.
        /// </summary>
        private PatchViewGrids()
        {
            actionProvider = new ActionProvider();
            RegisterInterfaces();
        }
        #endregion

        #region Methods
        public void Initialise()
        {
            
        }

        public static PatchViewGrids Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new PatchViewGrids();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Maps the id to a grid; CurvesGrid has no id here, and an unknown id leaves thisGrid
        /// null, which PopulateGrid answers with an empty list. Columns belong to the Dispatcher's
        /// thread, so a call from another thread runs the work there synchronously through Invoke
        /// and casts the returned object back to the list.
        /// </summary>
        [MenuAction("PopulateGrids")]
        public List<MenuItem> PopulateGrids(string GridId)
        {
            List<MenuItem> Items = new List<MenuItem>();
            QuickerDataGrid thisGrid = null;
            switch(GridId)
            {
                case "PatchedFixtures":
                    thisGrid = PatchedFixturesGrid;
                    break;
                case "Personality":
                    thisGrid = PersonalityGrid;
                    break;
                case "RDM":
                    thisGrid = RDMGrid;
                    break;
                case "ExchangeMapping":
                    thisGrid = ExchangeMappingGrid;
                    break;
                default:                    
                    break;
            }

            if (Dispatcher.CheckAccess())
            {                
                Items = PopulateGrid(thisGrid, GridId);
                return Items;
            }
            else
            {
                Items = (List<MenuItem>)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new DataGridDelegate(() =>
                {
                    return Items = PopulateGrid(thisGrid, GridId);
                }));
                return Items;
            }
        }

        /// <summary>
        /// Builds one MenuItem per column in column order, using the header text for all three
        /// constructor arguments. Highlight mirrors current visibility and Tag carries gridId so
        /// item_Selected can find the grid again; each call subscribes item_Selected on the new
        /// items only.
        /// </summary>
        public List<MenuItem> PopulateGrid(QuickerDataGrid grid, String gridId)
        {
            List<MenuItem> Items = new List<MenuItem>();
            if (grid != null)
            {
                foreach (System.Windows.Controls.DataGridColumn c in grid.Columns)
                {
                    MenuItem item = new MenuItem(c.Header.ToString(), c.Header.ToString(), c.Header.ToString());
                    if (c.Visibility == System.Windows.Visibility.Visible)
                    {
                        item.Highlight = true;
                    }
                    else
                    {
                        item.Highlight = false;
                    }
                    item.Tag = gridId;
                    item.Selected += new EventHandler<MenuItemSelectedEventArgs>(item_Selected);

                    Items.Add(item);
                }
            }

            return Items;
        }

        /// <summary>
        /// Lets Dispatcher.Invoke run PopulateGrid and hand its list back to the calling thread.
        /// </summary>
        delegate List<MenuItem> DataGridDelegate();

        /// <summary>
        /// Resolves the grid from the item's Tag with the same id table as PopulateGrids, then
        /// toggles the column on the Dispatcher's thread, blocking until done when called from
        /// elsewhere.
        /// </summary>
        private void item_Selected(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;

            QuickerDataGrid thisGrid = null;
            switch (item.Tag.ToString())
            {
                case "PatchedFixtures":
                    thisGrid = PatchedFixturesGrid;
                    break;
                case "Personality":
                    thisGrid = PersonalityGrid;
                    break;
                case "RDM":
                    thisGrid = RDMGrid;
                    break;
                case "ExchangeMapping":
                    thisGrid = ExchangeMappingGrid;
                    break;
                default:
                    break;
            }

            if (Dispatcher.CheckAccess())
            {
                UpdateSelectedMenuItem(item, thisGrid, item.Tag.ToString());                
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SelectItemDelegate(() =>
                {
                    UpdateSelectedMenuItem(item, thisGrid, item.Tag.ToString());
                }));
            }

        }

        /// <summary>
        /// Toggles every column whose header equals item.Name and recomputes the whole mask in the
        /// same pass. Example: three columns where the first is visible, the second hidden and the
        /// third just toggled on give bits 1 and 4, so 5. Only PatchedFixtures, Personality and RDM
        /// store the mask; ExchangeMapping columns change visibility without a mask being kept.
        /// </summary>
        private void UpdateSelectedMenuItem(MenuItem item, QuickerDataGrid grid, String gridId)
        {
            int bit = 1;
            int bitValue = 0;
            foreach (System.Windows.Controls.DataGridColumn c in grid.Columns)
            {
                if (c.Header.ToString() == item.Name)
                {
                    if (c.Visibility == System.Windows.Visibility.Visible)
                    {
                        c.Visibility = System.Windows.Visibility.Collapsed;
                        item.Highlight = false;
                    }
                    else
                    {
                        c.Visibility = System.Windows.Visibility.Visible;
                        item.Highlight = true;
                    }
                }

                // Checked after the toggle so the mask reflects the new state of this column.
                if (c.Visibility == System.Windows.Visibility.Visible)
                {
                    bitValue = bitValue | bit;
                }
                // The bit doubles for every column, matched or not, keeping bit position tied to
                // column index.
                bit = bit * 2;
            }

            switch (gridId)
            {
                case "PatchedFixtures":
                    PatchedFixturesValue = bitValue;
                    break;
                case "Personality":
                    PersonalityValue = bitValue;
                    break;
                case "RDM":
                    RDMValue = bitValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Used to marshal UpdateSelectedMenuItem onto the Dispatcher's thread.
        /// </summary>
        private delegate void SelectItemDelegate();

        #endregion

        #region Properties
        /// <summary>
        /// Setters only store the reference; assigning a grid neither rebuilds menus nor applies a
        /// mask, which is left to InitGrids.
        /// </summary>
        public QuickerDataGrid PatchedFixturesGrid
        {
            get
            {
                return dataGrid;
            }
            set
            {
                if (value != dataGrid)
                {
                    dataGrid = value;
                }
            }
        }

        public QuickerDataGrid PersonalityGrid
        {
            get
            {
                return personalityGrid;
            }
            set
            {
                if (value != personalityGrid)
                {
                    personalityGrid = value;
                }
            }
        }

        public QuickerDataGrid RDMGrid
        {
            get
            {
                return rdmGrid;
            }
            set
            {
                if (value != rdmGrid)
                {
                    rdmGrid = value;
                }
            }
        }

        public QuickerDataGrid ExchangeMappingGrid
        {
            get
            {
                return exchangeMappingGrid;
            }
            set
            {
                if (value != exchangeMappingGrid)
                {
                    exchangeMappingGrid = value;
                }
            }
        }

        /// <summary>
        /// CurvesGrid is held but takes part in no id lookup or mask here.
        /// </summary>
        public QuickerDataGrid CurvesGrid
        {
            get
            {
                return curvesGrid;
            }
            set
            {
                if (value != curvesGrid)
                {
                    curvesGrid = value;
                }
            }
        }

        /// <summary>
        /// Plain mask storage; UpdateSelectedMenuItem writes these values and InitGrids reads them.
        /// </summary>
        public int PatchedFixturesValue
        {
            get
            {
                return patchedFixturesValue;
            }
            set
            {
                patchedFixturesValue = value;
            }
        }

        public int PersonalityValue
        {
            get
            {
                return personalityValue;
            }
            set
            {
                personalityValue = value;
            }
        }

        public int RDMValue
        {
            get
            {
                return rdmValue;
            }
            set
            {
                rdmValue = value;
            }
        }
        #endregion

        #region IMenuProvider Members


        public void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        public ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }
            // Disposes the provider being replaced before storing the new one; RegisterInterfaces
            // is not called again here, so this setter registers nothing with the new provider.
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        #endregion

        /// <summary>
        /// Each branch reads Columns, so all three grids must be set first. With -1 every column is
        /// made visible; OR-ing any bit into -1, which has all bits set, leaves it -1, so the value
        /// stays -1 and later calls show all columns again until a selection stores a real mask.
        /// </summary>
        public void InitGrids()
        {
            if (PatchedFixturesValue == -1)
            {
                int bit = 1;
                foreach (System.Windows.Controls.DataGridColumn c in PatchedFixturesGrid.Columns)
                {
                    PatchedFixturesValue = PatchedFixturesValue | bit;
                    bit = bit * 2;
                    c.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                SetupGrid(PatchedFixturesValue, PatchedFixturesGrid);
            }

            if (PersonalityValue == -1)
            {
                int bit = 1;
                foreach (System.Windows.Controls.DataGridColumn c in PersonalityGrid.Columns)
                {
                    PersonalityValue = PersonalityValue | bit;
                    bit = bit * 2;
                    c.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                SetupGrid(PersonalityValue, PersonalityGrid);
            }

            if (RDMValue == -1)
            {
                int bit = 1;
                foreach (System.Windows.Controls.DataGridColumn c in RDMGrid.Columns)
                {
                    RDMValue = RDMValue | bit;
                    bit = bit * 2;
                    c.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                SetupGrid(RDMValue, RDMGrid);
            }

        }

        /// <summary>
        /// Applies a mask column by column: bit i set shows column i, clear collapses it. Example:
        /// 5 on four columns shows the first and third and collapses the second and fourth; columns
        /// past the highest set bit are collapsed.
        /// </summary>
        public void SetupGrid(int bitValue, QuickerDataGrid grid)
        {
            int bit = 1;
            foreach (System.Windows.Controls.DataGridColumn c in grid.Columns)
            {
                if ((bitValue & bit) > 0)
                {
                    c.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    c.Visibility = System.Windows.Visibility.Collapsed;
                }
                bit = bit * 2;
            }
        }
    }
}
