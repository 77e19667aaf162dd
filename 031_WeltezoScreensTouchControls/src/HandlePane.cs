/*
 * Shows one page of handles from a handle group as a skinnable WPF control. It feeds a
 * HandleGroupViewModel and two template parts: a pane container for the handle buttons and a page
 * selector. Settings arrive as named entries in Properties and are applied in OnPropertiesChanged,
 * which in turn swaps the controller and the group and rewires their events. Events from the
 * controller and the group are queued on the dispatcher before the view model is touched. A handle
 * update records its index, so in dynamic mode the page grows in whole screens to cover the
 * highest occupied slot. Presses and range selections in the container become menu inputs sent
 * through the MenuManager under SelectionId.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Menus;

using HandleGroup = Weltezo.Titan.Controllers.Handles.HandleGroup;
using Weltezo.Titan.Controllers;
using System.Windows.Threading;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Screens.Layout.Scrolling;
using System.Windows.Input;
using Weltezo.Screens.Touch.ViewModels;
using System.Diagnostics;

#endregion

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Registered for layouts under the name handlePane, so its settings can come from layout
    /// properties as well as from XAML.
    /// </summary>
    [LayoutControl("handlePane")]
    public class HandlePane : SkinableScreenControl
    {

        #region Statics
        static HandlePane()
        {
            // Points the default style key at HandlePane so that the theme style for this type is
            // applied instead of the base control's style. That style supplies the PART_ children
            // looked up in OnApplyTemplate.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HandlePane), new FrameworkPropertyMetadata(typeof(HandlePane)));
        }

        /// <summary>
        /// Maps handle type names to their state-info types. It is built on the first
        /// OnPropertiesChanged call, and an unknown name resolves to null in
        /// ResolvePropertyTypeString.
        /// </summary>
        private Dictionary<string, Type> handleTypeStringToTypeLookUpTable;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// ShowPages reserves extra column width in the container through OnShowPagesChanged.
        /// ShowBanks below has no change callback and only stores its value.
        /// </summary>
        public static readonly DependencyProperty ShowPagesProperty = DependencyProperty.Register("ShowPages",
                typeof(bool), typeof(HandlePane), new UIPropertyMetadata(false, OnShowPagesChanged));

        public static readonly DependencyProperty ShowBanksProperty = DependencyProperty.Register("ShowBanks",
                typeof(bool), typeof(HandlePane), new UIPropertyMetadata(false));

        /// <summary>
        /// Default legend, shown until a PaneLegend property is supplied.
        /// </summary>
        public static DependencyProperty PaneLegendProperty = DependencyProperty.Register("PaneLegend", typeof(string),
                typeof(HandlePane), new PropertyMetadata("Fixture and Groups Pane"));

        #endregion

        public HandlePane()
        {
            // The view model is created once here and lives as long as the control. The
            // controller, group, icons and display settings are pushed into it later, and Dispose
            // releases it.
            HandleGroupModel = new HandleGroupViewModel();
        }

        public HandleGroupViewModel HandleGroupModel { get; set; }

        public bool ShowPages
        {
            get { return (bool)GetValue(ShowPagesProperty); }
            set { SetValue(ShowPagesProperty, value); }
        }

        private static void OnShowPagesChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // The container exists only after OnApplyTemplate, so a change made before then is
            // skipped here; OnApplyTemplate applies ShowPages again once the container is found.
            if (source is HandlePane s && s.handleContainer != null)
            {
                s.handleContainer.SetExtraWidthForColumns(s.ShowPages);
            }
        }

        public bool ShowBanks
        {
            get { return (bool)GetValue(ShowBanksProperty); }
            set { SetValue(ShowBanksProperty, value); }
        }

        private void currentHandleGroup_PagesChanged(object sender,  EventArgs e)
        {
            UpdatePageLegends();
        }

        private void UpdatePageLegends()
        {
            // Group events may arrive on a worker thread. In that case the update is requeued on
            // the UI dispatcher instead of touching the view model directly.
            if (Dispatcher.CheckAccess())
            {
                HandleGroupModel.UpdatePageDescriptions();
                HandleGroupModel.UpdateBanks();
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(UpdatePageLegends));
            }
        }

        public string PaneLegend
        {
            // This is to help with the thread to screens communication issue
            get
            {
                // Invoke runs the read at once when called on the UI thread and waits for the UI
                // thread otherwise, so this getter can be called from any thread.
                return (string)Dispatcher.Invoke(new DispatcherOperationCallback((a) =>
                {
                    return GetValue(PaneLegendProperty);

                }), PaneLegendProperty);
            }

            set
            {
                // The write is always queued with BeginInvoke, even from the UI thread. A read
                // straight after a set can therefore still return the previous legend until the
                // dispatcher runs the queued call.
                Dispatcher.BeginInvoke(new System.Threading.SendOrPostCallback((a) =>
                {
                    SetValue(PaneLegendProperty, value);
                }), value);
            }
        }

        private int handleCountPerPage;
        public int HandleCountPerPage
        {
            get { return handleCountPerPage; }
            set
            {
                // Only a real change is applied. The count goes to the view model as its visible
                // item count. In dynamic mode FixedItemCount is cleared to null; otherwise it
                // mirrors this count. This setter does not call UpdateDynamicSize, so
                // UpdateDynamicSize can assign it without recursing.
                if (handleCountPerPage != value)
                {
                    handleCountPerPage = value;
                    HandleGroupModel.VisibleItems = handleCountPerPage;
                    if (DynamicResize)
                    {
                        FixedItemCount = null;
                    }
                    else
                    {
                        FixedItemCount = HandleCountPerPage;
                    }
                }
            }
        }

        private int handleStartIndex;
        public int HandleStartIndex
        {
            get { return handleStartIndex; }
            set
            {
                if (handleStartIndex != value)
                {
                    handleStartIndex = value;
                    // Forwarded to the view model only when the value changes.
                    HandleGroupModel.HandleStartIndex = handleStartIndex;
                }
            }
        }

        private bool dynamicResize;
        public bool DynamicResize
        {
            get { return dynamicResize; }
            set
            {
                // Switching to dynamic mode clears FixedItemCount, and switching to fixed mode
                // pins it to the current HandleCountPerPage. UpdateDynamicSize runs afterwards and
                // does nothing unless dynamic mode is on and the container exists.
                if (dynamicResize != value)
                {
                    dynamicResize = value;
                    if (dynamicResize)
                    {
                        FixedItemCount = null;
                    }
                    else
                    {
                        FixedItemCount = HandleCountPerPage;
                    }
                    UpdateDynamicSize();
                }
            }
        }

        private int largestOccupiedIndex = 0;
        public int MaxOccupiedIndex
        {
            get { return largestOccupiedIndex; }
            set
            {
                // The change test uses the raw value, but a negative value is stored as 0. Each
                // stored change resizes the page through UpdateDynamicSize.
                if (largestOccupiedIndex != value)
                {
                    largestOccupiedIndex = value < 0 ? 0 : value;
                    UpdateDynamicSize();
                }
            }
        }

        protected void UseIndex(int index)
        {
            // Only ever raises the recorded maximum. It is lowered only by direct assignment, as
            // in CurrentHandleGroup and OnHandlesReset.
            if (index > MaxOccupiedIndex)
            {
                MaxOccupiedIndex = index;
            }
        }

        /// <summary>
        /// Grows or trims the page size to whole screens of MaxVisibleItems. The growth formula
        /// adds one screen plus the gap to the next screen boundary. With MaxOccupiedIndex 5 and 4
        /// visible items it gives 5 + 4 + (4 - 1) = 12. With MaxOccupiedIndex 0 it gives 0 + 4 + 4
        /// = 8, two screens.
        /// </summary>
        protected void UpdateDynamicSize()
        {
            if (DynamicResize && handleContainer != null)
            {
                int oldHandleCount = HandleCountPerPage;
                int newHandleCount = oldHandleCount;
                if (handleContainer.MaxVisibleItems != 0)
                {
                    newHandleCount = MaxOccupiedIndex + handleContainer.MaxVisibleItems + (handleContainer.MaxVisibleItems - ((MaxOccupiedIndex) % handleContainer.MaxVisibleItems));
                }
                // A larger result replaces the count. Otherwise the current count is rounded down
                // to a multiple of the screen, so 10 becomes 8 with 4 visible items, and it never
                // drops below its own whole screens.
                if (newHandleCount > oldHandleCount)
                {
                    HandleCountPerPage = newHandleCount;
                }
                else
                {
                    HandleCountPerPage = ((int)Math.Floor(oldHandleCount / (double)handleContainer.MaxVisibleItems)) * handleContainer.MaxVisibleItems;
                }
            }
        }

        /// <summary>
        /// When true, OnMouseLeftButtonDown and OnMouseLeftButtonUp stop handing presses on the
        /// pane body to the container. Selection then comes only from the container's own
        /// MouseDownOnHandle and RangeSelected events.
        /// </summary>
        public static readonly DependencyProperty OnlyPreceiseButtonClicksAllowedProperty = DependencyProperty.Register("OnlyPreceiseButtonClicksAllowed",
               typeof(bool), typeof(HandlePane), new UIPropertyMetadata(false));

        public bool OnlyPreceiseButtonClicksAllowed
        {
            get { return (bool)GetValue(OnlyPreceiseButtonClicksAllowedProperty); }
            set { SetValue(OnlyPreceiseButtonClicksAllowedProperty, value); }
        }

        public static readonly DependencyProperty IsMarqueeSelectionEnabledProperty = DependencyProperty.Register("IsMarqueeSelectionEnabled",
                typeof(bool), typeof(HandlePane), new UIPropertyMetadata(true));

        public bool IsMarqueeSelectionEnabled
        {
            get { return (bool)GetValue(IsMarqueeSelectionEnabledProperty); }
            set { SetValue(IsMarqueeSelectionEnabledProperty, value); }
        }

        /// <summary>
        /// ButtonScale holds the effective size, written by UpdateButtonSize from LocalButtonSize
        /// and GlobalButtonSize. A value set here directly is overwritten at the next change of
        /// either of those.
        /// </summary>
        public static readonly DependencyProperty ButtonScaleProperty = DependencyProperty.Register("ButtonScale",
               typeof(HandleButtonSize), typeof(HandlePane), new PropertyMetadata(HandleButtonSize.Normal));

        public HandleButtonSize ButtonScale
        {
            get { return (HandleButtonSize)GetValue(ButtonScaleProperty); }
            set 
            {
                SetValue(ButtonScaleProperty, value); 
            }
        }

        /// <summary>
        /// Global is the value meaning "use GlobalButtonSize"; any other local value takes
        /// precedence.
        /// </summary>
        private HandleButtonSize localButtonSize = HandleButtonSize.Global;
        public HandleButtonSize LocalButtonSize
        {
            get { return localButtonSize; }
            set
            {
                if (localButtonSize != value)
                {
                    localButtonSize = value;
                    UpdateButtonSize();
                }
            }
        }

        /// <summary>
        /// Filled from the HandleButtonScale layout property and consulted only while
        /// LocalButtonSize is Global.
        /// </summary>
        private HandleButtonSize globalButtonSize = HandleButtonSize.Normal;
        public HandleButtonSize GlobalButtonSize
        {
            get { return globalButtonSize; }
            set
            {
                if (globalButtonSize != value)
                {
                    globalButtonSize = value;
                    UpdateButtonSize();
                }
            }
        }

        /// <summary>
        /// A local size other than Global overrides the global one. For example, Local = Global
        /// with Global = Normal gives Normal, while Local = Large gives Large.
        /// </summary>
        protected void UpdateButtonSize()
        {
            ButtonScale = LocalButtonSize != HandleButtonSize.Global ? LocalButtonSize : GlobalButtonSize;
        }

        /// <summary>
        /// Null while the pane sizes itself dynamically. When DynamicResize is off it mirrors
        /// HandleCountPerPage.
        /// </summary>
        public static readonly DependencyProperty FixedItemCountProperty = DependencyProperty.Register("FixedItemCount",
            typeof(int?), typeof(HandlePane), new UIPropertyMetadata(null));

        public int? FixedItemCount
        {
            get { return (int?)GetValue(FixedItemCountProperty); }
            set { SetValue(FixedItemCountProperty, value); }
        }

        /// <summary>
        /// Both default to 1 and are coerced through CoerceAboveZero, so a zero or negative value
        /// from the Columns or Rows property becomes 1.
        /// </summary>
        public static readonly DependencyProperty FixedRowsProperty = DependencyProperty.Register("FixedRows", typeof(int),
                typeof(HandlePane), new PropertyMetadata(1, null, CoerceAboveZero));

        public static readonly DependencyProperty FixedColumnsProperty = DependencyProperty.Register("FixedColumns", typeof(int),
                typeof(HandlePane), new PropertyMetadata(1, null, CoerceAboveZero));

        public int FixedRows
        {
            get { return (int)GetValue(FixedRowsProperty); }
            set { SetValue(FixedRowsProperty, value); }
        }

        public int FixedColumns
        {
            get { return (int)GetValue(FixedColumnsProperty); }
            set { SetValue(FixedColumnsProperty, value); }
        }

        /// <summary>
        /// Coercion shared by FixedRows and FixedColumns: 3 stays 3, while 0 or -2 become 1.
        /// </summary>
        private static object CoerceAboveZero(DependencyObject d, object baseValue)
        {
            int value = (int)baseValue;
            return value > 0 ? value : 1;
        }

        /// <summary>
        /// Defaults to user numbers. On change it is pushed into the container when the container
        /// exists.
        /// </summary>
        private CommandController.ChannelSelectionModes displayNumberType = CommandController.ChannelSelectionModes.UserNumber;

        public CommandController.ChannelSelectionModes DisplayNumberType
        {
            get { return displayNumberType; }
            set
            {
                if (displayNumberType != value)
                {
                    displayNumberType = value;
                    if (handleContainer != null)
                    {
                        handleContainer.DisplayNumberType = displayNumberType;
                    }
                }
            }
        }


        private HandleGroup currentHandleGroup;
        public HandleGroup CurrentHandleGroup
        {
            get { return currentHandleGroup; }
            set
            {
                // Event handlers move from the old group to the new one, so only the current group
                // drives updates. The view model is told about the new group last, even when it is
                // null.
                if (currentHandleGroup != value)
                {
                    if (currentHandleGroup != null)
                    {
                        currentHandleGroup.PageChanged -= HandlePane_PageChanged;
                        currentHandleGroup.HeldOrLockedHandleChanged -= currentHandleGroup_HeldOverHandleChanged;
                        currentHandleGroup.PagesChanged -= currentHandleGroup_PagesChanged;

                        currentHandleGroup.HandleClaimed -= handleGroup_HandleClaimed;

                    }

                    currentHandleGroup = value;

                    if (currentHandleGroup != null)
                    {
                        currentHandleGroup.PageChanged += HandlePane_PageChanged;
                        currentHandleGroup.HeldOrLockedHandleChanged += currentHandleGroup_HeldOverHandleChanged;
                        currentHandleGroup.PagesChanged += currentHandleGroup_PagesChanged;

                        currentHandleGroup.HandleClaimed += handleGroup_HandleClaimed;

                        //the MaxOccupied Index is based on the current page, 
                        //this should also update when the page changes
                        MaxOccupiedIndex = currentHandleGroup.GetMaxOccupiedIndex();

                        UpdatePageLegends();
                    }

                    HandleGroupModel.CurrentHandleGroup = currentHandleGroup;
                }
            }
        }

        private bool displayHalo;
        public bool DisplayHalo
        {
            get { return displayHalo; }
            set { displayHalo = value; }
        }

        private HandleHaloView showHalo = HandleHaloView.Custom;
        public HandleHaloView ShowHalo
        {
            get { return showHalo; }
            set { showHalo = value; }
        }

        private void UpdateShowHalo()
        {
            // With DisplayHalo false the result is None whatever ShowHalo holds; with it true,
            // ShowHalo picks the view.
            HandleGroupModel.ShowHalo = DisplayHalo ? ShowHalo : HandleHaloView.None;
        }
        public string HandleGroupName
        {
            get { return CurrentHandleGroup == null ? string.Empty : CurrentHandleGroup.Name; }
            set
            {
                // The name is resolved through HandleController.Group and is ignored while no
                // controller is set, which is why OnPropertiesChanged applies HandleController
                // before HandleGroupName. The getter returns an empty string while there is no
                // group.
                if (HandleGroupName != value && HandleController != null)
                {
                    CurrentHandleGroup = HandleController.Group(value);
                }
            }
        }

        private int pageCount = 4;
        public int PageCount
        {
            get { return pageCount; }
            set
            {
                pageCount = value;
            }
        }


        private MenuManager menuManager;
        public MenuManager MenuManager
        {
            get { return menuManager; }
            set
            {
                menuManager = value;
            }
        }

        private string selectionId = "";
        public string SelectionId
        {
            get { return selectionId; }
            set
            {
                selectionId = value;
            }
        }

        private PageScrollPositions pageScrollPositions = null;
        public PageScrollPositions PageScrollPositions
        {
            get { return pageScrollPositions; }
            set
            {
                // Shared with the page selector: it is passed on here when the selector exists and
                // again in OnApplyTemplate, and Dispose saves the selector's current position
                // before teardown.
                if (pageScrollPositions != value)
                {
                    pageScrollPositions = value;
                    if (pageSelector != null)
                    {
                        pageSelector.PageScrollPositions = pageScrollPositions;
                    }
                }
            }
        }


        /// <summary>
        /// Template parts are looked up by these names in OnApplyTemplate. Either may be missing,
        /// and the uses check them for null.
        /// </summary>
        private PaneContainer handleContainer;
        private static readonly string handleContainerReferenceName = "PART_HandleContainer";
        private HandlePageSelector pageSelector;
        private static readonly string pageSelectorReferenceName = "PART_PageSelector";

        private HandleController handleController;
        public HandleController HandleController
        {
            get { return handleController; }
            set
            {
                // Moves the HandleReleased and HandlesReset subscriptions from the old controller
                // to the new one. The view model's Programmers are updated only when a controller
                // is set, so clearing the controller leaves the last list in place.
                if (handleController != value)
                {
                    if (handleController != null)
                    {
                        handleController.HandleReleased -= handleController_HandleReleased;
                        handleController.HandlesReset -= handleController_HandlesReset;
                    }

                    handleController = value;

                    if (handleController != null)
                    {
                        handleController.HandleReleased += handleController_HandleReleased;
                        handleController.HandlesReset += handleController_HandlesReset;
                        HandleGroupModel.Programmers = HandleController.Programmers;
                    }
                }
            }
        }

        private void handleController_HandlesReset(object sender, EventArgs e)
        {
            // The reset is raised from the controller's side, so the work is queued on the
            // dispatcher.
            this.Dispatcher.BeginInvoke(new VoidHandler(OnHandlesReset));
        }

        /// <summary>
        /// With dynamic sizing the count first drops back to one screen, and then MaxOccupiedIndex
        /// is cleared. If the maximum was nonzero, clearing it reruns UpdateDynamicSize: with 4
        /// visible items the count goes from 4 to 0 + 4 + 4 = 8. The view model is refreshed only
        /// when a group is set, and the container is reset last.
        /// </summary>
        protected virtual void OnHandlesReset()
        {
            if (DynamicResize && handleContainer != null)
            {
                HandleCountPerPage = handleContainer.MaxVisibleItems;
            }
            MaxOccupiedIndex = 0;
            if (CurrentHandleGroup != null)
            {
                HandleGroupModel.UpdateAll();
                HandleGroupModel.UpdatePageDescriptions();
            }
            if (handleContainer != null)
            {
                handleContainer.HandleReset();
            }
        }

        private void handleController_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            // The page check runs where the event is raised, so releases on other pages are never
            // queued. UpdateHandle checks the page again when the queued call runs.
            if (CurrentHandleGroup != null && CurrentHandleGroup.IsMatchingPage(e.Handle.Group, e.Handle.Page, CurrentHandleGroup.Page))
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ItemHandleHandler(UpdateHandle), new HandleReference(e.Handle));
            }
        }

        private void handleGroup_HandleClaimed(object sender, HandleEventArgs e)
        {
            // Claims are queued without a page check; UpdateHandle drops handles that are not on
            // the current page.
            Dispatcher.BeginInvoke(new ItemHandleHandler(UpdateHandle), e.Handle);
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (handleTypeStringToTypeLookUpTable == null)
            {
                CreateHandleTypeStringLookUpTable();
            }

            if (Properties != null)
            {
                // Properties may change on another thread. In that case the whole method is
                // requeued on the dispatcher and applied there in full.
                if (Dispatcher.CheckAccess())
                {
                    // Order matters here: IconController and HandleController are set before
                    // HandleGroupName, because the group name is resolved through the controller.
                    if (Properties.ContainsKey("IconController"))
                    {
                        IconController = Properties["IconController"].Value as IconController;
                    }
                    if (Properties.ContainsKey("HandleController"))
                    {
                        HandleController = Properties["HandleController"].Value as HandleController;
                    }

                    if (Properties.ContainsKey("PaneLegend"))
                    {
                        // Goes through the PaneLegend setter, which queues the write on the
                        // dispatcher even though this code already runs on the UI thread.
                        PaneLegend = Properties["PaneLegend"].Value as string;
                    }

                    if (Properties.ContainsKey("HandleGroupName"))
                    {
                        HandleGroupName = Properties["HandleGroupName"].Value as string;
                    }

                    if (Properties.ContainsKey("ShowPages"))
                    {
                        // The value is unboxed directly, so a value that is not a bool throws
                        // here.
                        ShowPages = (bool)Properties["ShowPages"].Value;
                    }

                    if (TryGetPropertyBoolean("ShowBanks", out bool showBanks))
                    {
                        ShowBanks = showBanks;
                    }

                    if (Properties.ContainsKey("DisplayNumberType"))

                    {
                        DisplayNumberType = (CommandController.ChannelSelectionModes)Properties["DisplayNumberType"].Value;
                    }

                    ActionParameter parameter;

                    // A fixed count turns dynamic sizing off first, so the DynamicResize setter
                    // pins FixedItemCount before the new count replaces it. A count of any other
                    // type throws. For example, FixedHandleCountPerPage 24 gives FixedItemCount
                    // 24, while an absent entry makes the pane dynamic with FixedItemCount null.
                    if (Properties.TryGetValue("FixedHandleCountPerPage", out parameter))
                    {
                        if (parameter.Value is int)
                        {
                            DynamicResize = false;
                            HandleCountPerPage = (int)parameter.Value;
                        }
                        else
                        {
                            throw new ArgumentException("Unsuported type for FixedHandleCountPerPage property");
                        }
                    }
                    else
                    {
                        // The DynamicResize setter reacts only to a change, so calling this method
                        // again without the entry does not resize again.
                        DynamicResize = true;
                    }

                    if (TryGetPropertyInteger("HandleStartIndex", out int handleStartIndex))
                    {
                        HandleStartIndex = handleStartIndex;
                    }

                    // The scale may arrive as the enum itself or as its name. Enum.Parse is
                    // case-sensitive and throws for a name that matches no member, and any other
                    // value type throws below.
                    if (Properties.TryGetValue("HandleButtonScale", out parameter))
                    {
                        if (parameter.Value is HandleButtonSize)
                        {
                            GlobalButtonSize = (HandleButtonSize)parameter.Value;
                        }
                        else if (parameter.Value is string)
                        {
                            GlobalButtonSize = (HandleButtonSize)Enum.Parse(typeof(HandleButtonSize), (string)parameter.Value);
                        }
                        else
                        {
                            throw new ArgumentException("Unsuported type for HandleButtonScale property");
                        }
                    }

                    // Rows and Columns are unboxed as int. FixedRows and FixedColumns then coerce
                    // values below 1 up to 1.
                    if (Properties.TryGetValue("Columns", out parameter))
                    {
                        FixedColumns = (int)parameter.Value;
                    }

                    if (Properties.TryGetValue("Rows", out parameter))
                    {
                        FixedRows = (int)parameter.Value;
                    }

                    if (Properties.TryGetValue("LocalHandleButtonScale", out parameter))
                    {
                        if (parameter.Value is HandleButtonSize)
                        {
                            LocalButtonSize = (HandleButtonSize)parameter.Value;
                        }
                        else if (parameter.Value is string)
                        {
                            LocalButtonSize = (HandleButtonSize)Enum.Parse(typeof(HandleButtonSize), (string)parameter.Value);
                        }
                        else
                        {
                            throw new ArgumentException("Unsuported type for LocalHandleButtonScale property");
                        }
                    }

                    // Only a string replaces SelectionId. While it stays empty, the container's
                    // handle and range events send no menu input.
                    if (Properties.ContainsKey("SelectionId") && Properties["SelectionId"].Value is string)
                    {
                        SelectionId = (string)Properties["SelectionId"].Value;
                    }

                    if (Properties.ContainsKey("MenuManager"))
                    {
                        MenuManager = Properties["MenuManager"].Value as MenuManager;
                    }

                    if (Properties.ContainsKey("PageScrollPositions"))
                    {
                        // A missing or wrongly typed value is replaced by a new
                        // PageScrollPositions written back into the property. Later reads of the
                        // same property then share this instance with the page selector.
                        if (!(Properties["PageScrollPositions"].Value is PageScrollPositions))
                        {
                            Properties["PageScrollPositions"].Value = new PageScrollPositions();
                        }
                        PageScrollPositions = (PageScrollPositions)Properties["PageScrollPositions"].Value;
                    }

                    if (Properties.ContainsKey("ShowDmxAddress"))
                    {
                        HandleGroupModel.ShowDmxAddress = (bool)Properties["ShowDmxAddress"].Value;
                    }

                    if (Properties.ContainsKey("DisplayHalo"))
                    {
                        // DisplayHalo and ShowHalo each recompute the view model's halo, so the
                        // result depends only on the final pair of values, whichever entries are
                        // present.
                        DisplayHalo = (bool)Properties["DisplayHalo"].Value;
                        UpdateShowHalo();
                    }

                    if (Properties.ContainsKey("ShowHalo"))
                    {
                        ShowHalo = (HandleHaloView)Properties["ShowHalo"].Value;
                        UpdateShowHalo();
                    }

                    if (Properties.ContainsKey("TimeCodeDisplayMode"))
                    {
                        HandleGroupModel.TimeCodeDisplayMode = (bool)Properties["TimeCodeDisplayMode"].Value;
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
                }
            }
        }

        private IconController iconController;

        protected IconController IconController
        {
            get { return iconController; }
            set
            {
                if (iconController != value)
                {
                    iconController = value;
                    // The icon controller is forwarded to the view model only on change.
                    HandleGroupModel.IconController = value;
                }
            }
        }

        private Type ResolvePropertyTypeString(string handleTypeString)
        {
            Type propertyType = null;

            // An unknown name leaves propertyType null instead of throwing. The lookup works only
            // once OnPropertiesChanged has built the table.
            handleTypeStringToTypeLookUpTable.TryGetValue(handleTypeString, out propertyType);

            return propertyType;
        }

        private void CreateHandleTypeStringLookUpTable()
        {
            // Keys are the layout's type names and values the matching state-info types. The
            // default comparer makes lookups case-sensitive.
            handleTypeStringToTypeLookUpTable = new Dictionary<string, Type>();

            handleTypeStringToTypeLookUpTable.Add("Fixture", typeof(FixtureStateInfo));
            handleTypeStringToTypeLookUpTable.Add("Group", typeof(GroupStateInfo));
            handleTypeStringToTypeLookUpTable.Add("Playback", typeof(PlaybackStateInfo));
            handleTypeStringToTypeLookUpTable.Add("Cue", typeof(MemoryStateInfo));
            handleTypeStringToTypeLookUpTable.Add("CueList", typeof(CueListStateInfo));
            handleTypeStringToTypeLookUpTable.Add("Chase", typeof(ChaseStateInfo));
            handleTypeStringToTypeLookUpTable.Add("Palette", typeof(PaletteStateInfo));
            handleTypeStringToTypeLookUpTable.Add("SteppedPlayback", typeof(SteppedPlaybackStateInfo));
            handleTypeStringToTypeLookUpTable.Add("UnfoldedPlayback", typeof(UnfoldedPlaybackStepInfo));
            handleTypeStringToTypeLookUpTable.Add("UnfoldedChase", typeof(UnfoldedChaseStepStateInfo));
            handleTypeStringToTypeLookUpTable.Add("UnfoldedCueList", typeof(UnfoldedCueListStepStateInfo));
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                // A custom skin may leave out either template child. The as casts then leave the
                // field null, and later code skips that part.
                handleContainer = GetTemplateChild(handleContainerReferenceName) as PaneContainer;

                if (handleContainer != null)
                {
                    handleContainer.RangeSelected += new EventHandler<RangeSelectionEventArgs>(handleContainer_RangeSelected);
                    handleContainer.MouseDownOnHandle += new EventHandler<HandleEventArgs>(handleContainer_MouseDownOnHandle);
                    handleContainer.MaxVisibleItemsChanged += handleContainer_MaxVisibileItemsChanged;
                    // Reapplies settings that may have been made before the template existed: the
                    // extra column width for ShowPages, and the dynamic size, which needs the
                    // container's MaxVisibleItems.
                    handleContainer.SetExtraWidthForColumns(ShowPages);
                    UpdateDynamicSize();
                }

                pageSelector = GetTemplateChild(pageSelectorReferenceName) as HandlePageSelector;

                if(pageSelector != null)
                {
                    pageSelector.PageScrollPositions = PageScrollPositions;
                    pageSelector.PageScrollChanged += pageSelector_PageScrollChanged;
                    pageSelector.Loaded += pageSelector_Loaded;
                }
            }
            catch (Exception ex)
            {
                // Failures while applying the template are logged as errors and not rethrown, so
                // the control stays up with whatever parts were found.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void pageSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the stored scroll position once the selector is loaded, then detaches so
            // that later Loaded events do not restore it again.
            pageSelector.UpdateCurrentPageScrollPosition();
            pageSelector.Loaded -= pageSelector_Loaded;
        }

        private void pageSelector_PageScrollChanged(object sender, ScrollRequest e)
        {
            if(handleContainer != null)
            {
                // Scroll requests from the selector reach the container as a count.
                handleContainer.ScrollPageContent(e.Count);
            }
        }

        private void handleContainer_MaxVisibileItemsChanged(object sender, EventArgs e)
        {
            // In dynamic mode, a change in how many items fit on screen resizes the page.
            UpdateDynamicSize();
        }

        protected virtual ActionParameter[] GetInjectInputParameters()
        {
            // Each injected input carries the time it was built. Subclasses can override this to
            // add parameters.
            return new ActionParameter[] { new ActionParameter("timeStamp", DateTime.Now) };
        }

        private void handleContainer_MouseDownOnHandle(object sender, HandleEventArgs e)
        {
            // Needs a menu manager, a non-empty selection id and a handle. The press is queued
            // with the handle's group and index.
            if (menuManager != null && selectionId != "" && e.Handle != null)
            {
                menuManager.BeginInjectInput(MenuEventTypes.OnButtonDown, selectionId, e.Handle.Group, e.Handle.Index, GetInjectInputParameters());
            }
        }

        /// <summary>
        /// Two shapes are handled. One is a handle list with a start handle; the other is a start
        /// and end pair. A preview only sends the preview range. A committed list also sends
        /// OnButtonUp for the start handle, even when the list is empty and no range event was sent.
        /// </summary>
        private void handleContainer_RangeSelected(object sender, RangeSelectionEventArgs e)
        {
            if (MenuManager != null && SelectionId != "")
            {
                if (e.HandleList != null && e.StartHandle != null)
                {
                    List<Handle> handles = e.HandleList;
                    // Indexes are collected in the order the container supplied the handles.
                    List<int> handleIndexes = new List<int>();
                    foreach (Handle h in handles)
                    {
                        handleIndexes.Add(h.Index);
                    }
                    // The range event is skipped for an empty list, but the OnButtonUp below still
                    // ends the press on the start handle.
                    if (handles.Count > 0)
                    {
                        menuManager.BeginInjectInput(e.Preview ? MenuEventTypes.OnPreviewRangeSelect : MenuEventTypes.OnRangeSelect, SelectionId, e.StartHandle.Group, handleIndexes);
                    }

                    if (!e.Preview)
                    {
                        menuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, SelectionId, e.StartHandle.Group, e.StartHandle.Index, GetInjectInputParameters());
                    }
                }
                else if (e.StartHandle != null && e.EndHandle != null)
                {
                    // If start and end compare equal, only OnButtonUp for the start handle is
                    // sent. For a drag from handle 3 to handle 7, down and up are sent for 7, then
                    // up for 3.
                    if (e.StartHandle.CompareTo(e.EndHandle) != 0)
                    {
                        menuManager.BeginInjectInput(MenuEventTypes.OnButtonDown, SelectionId, e.EndHandle.Group, e.EndHandle.Index, GetInjectInputParameters());
                        menuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, SelectionId, e.EndHandle.Group, e.EndHandle.Index, GetInjectInputParameters());
                    }
                    menuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, SelectionId, e.StartHandle.Group, e.StartHandle.Index, GetInjectInputParameters());
                }
            }
        }

        private void UpdateHandle(Handle handle)
        {
            // The handle must be on the current group's current page, according to IsMatchingPage,
            // and its index must be valid for the view model. Then the slot is refreshed, and
            // UseIndex may enlarge the page in dynamic mode.
            if (handle != null && CurrentHandleGroup != null && CurrentHandleGroup.IsMatchingPage(handle.Group, handle.Page, CurrentHandleGroup.Page))
            {
                int index = handle.Index;

                if (HandleGroupModel.IsValidHandleIndex(index))
                {
                    HandleGroupModel.UpdateHandleIndex(index);
                    UseIndex(index);
                }
            }
        }

        private void HandlePane_PageChanged(object sender, EventArgs e)
        {
            SyncHandlePage();
        }

        private void currentHandleGroup_HeldOverHandleChanged(object sender, EventArgs<int> e)
        {
            // Held or locked changes arrive off the UI thread, so the index is queued. It is
            // refreshed without UseIndex, so these changes never grow the page.
            this.Dispatcher.BeginInvoke(new IntHandler(OnHeldOverHandleChanged), e.Data);
        }

        private void OnHeldOverHandleChanged(int index)
        {
            if (HandleGroupModel.IsValidHandleIndex(index))
            {
                HandleGroupModel.UpdateHandleIndex(index);
            }
        }

        private void SyncHandlePage()
        {
            // On the UI thread, a page change raises MaxOccupiedIndex to the new page's highest
            // occupied index when that is larger, then refreshes every slot and the page
            // descriptions. With no group nothing happens; off the UI thread the call is requeued.
            if (Dispatcher.CheckAccess())
            {
                if (CurrentHandleGroup != null)
                {
                    UseIndex(CurrentHandleGroup.GetMaxOccupiedIndex());
                    HandleGroupModel.UpdateAll();
                    HandleGroupModel.UpdatePageDescriptions();
                    return;
                }
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new VoidHandler(SyncHandlePage));
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Unless only precise clicks are allowed, a press anywhere on the pane goes to the
            // container's own handler. If that leaves a start handle, the button-down is injected
            // at once with InjectInput rather than queued.
            if (handleContainer != null && !OnlyPreceiseButtonClicksAllowed)
            {
                handleContainer.listHandleDisplay_PreviewMouseLeftButtonDown(e);
                if (handleContainer != null && handleContainer.startHandle != null && MenuManager != null)
                {
                    MenuManager.InjectInput(MenuEventTypes.OnButtonDown, SelectionId
                                    , handleContainer.startHandle.Group, handleContainer.startHandle.Index, GetInjectInputParameters());
                }
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (handleContainer != null && !OnlyPreceiseButtonClicksAllowed)
            {
                // Releases take the same path, so the container can finish the press it started.
                handleContainer.listHandleDisplay_MouseLeftButtonUp(e);
            }

            base.OnPreviewMouseLeftButtonUp(e);
        }

        public override void Dispose()
        {
            try
            {
                // The scroll position is saved before the parts go away. Clearing HandleController
                // and CurrentHandleGroup through their setters unhooks the controller and group
                // event handlers and clears the view model's group. base.Dispose runs in the
                // finally block even if a step throws.
                if (pageSelector != null)
                {
                    pageSelector.SaveCurrentPageScrollPosition();
                }

                HandleController = null;
                CurrentHandleGroup = null;

                if(handleContainer != null)
                {
                    handleContainer.Dispose();
                }

                HandleGroupModel.Dispose();

            }
            finally
            {
                base.Dispose();
            }
        }
    }
}
