/*
 * Holds the view model for one shape on a cue, and an abstract touch control that collects the
 * controllers a playback options view needs and keeps two bindable filter lists in step with them.
 * Controllers arrive through OnPropertiesChanged, and each setter moves its event subscriptions
 * from the old instance to the new one; several setters also hand the new controller to
 * CueViewModel. Setting a MenuManager builds a hidden options menu stack, and every ItemsUpdated
 * from that stack queues either a resync of OptionFilters or PopOptionsView on the dispatcher.
 * ColumnFilters are rebuilt from the PlaybackView's ordered filters whenever the filters, the halo
 * flag or the selected filter id change. Routed commands and button clicks become named events
 * prefixed with ProviderName, and subclasses fill in the empty virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;
using leftSideItems = Weltezo.Screens.Layout.Wpf.MenuItemGroupViewModel;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.General.WpfControlLibrary;
using Weltezo.General.Utilities;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Shapes;
using Weltezo.Menus.Providers;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Bindable wrapper for one shape on a cue. Name is derived from ShapeInfo rather than stored
    /// independently, and ToggleShapeExecuted reads CueHandle and ShapeInfo.Id to say which shape
    /// to block.
    /// </summary>
    public class CueShapeViewModel : ViewModelBase
    {
        private string name = string.Empty;
        private ShapeStateInfo shapeInfo;
        private AcwCueShapeTracking trackingType;
        public ShapeStateInfo ShapeInfo
        {
            get
            {
                return shapeInfo;
            }
            set
            {
                // Only assigning a different ShapeInfo (by !=) refreshes Name; changes made inside
                // the instance already held are not picked up here. No change notification is
                // raised for ShapeInfo itself, only for Name.
                if (value != shapeInfo)
                {
                    shapeInfo = value;
                    OnShapeInfoUpdated();
                }
            }
        }
        private void OnShapeInfoUpdated()
        {
            // Name comes from the shape's legend, with AcwShapeType.Fountain passed in for the
            // default case.
            Name = ShapeInfo.GetLegendOrDefault(AcwShapeType.Fountain);
        }
        public string Name
        {
            get { return name; }
            set
            {
                // Null is normalised to empty, so bindings never see null and clearing an already
                // empty name raises no PropertyChanged.
                if (value == null)
                    value = string.Empty;

                if (value != name)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        public AcwCueShapeTracking TrackingType
        {
            get { return trackingType; }
            set
            {
                if (value != trackingType)
                {
                    trackingType = value;
                    OnPropertyChanged("TrackingType");
                }
            }
        }
        public PlaybackCueHandle CueHandle { get; set; }
    }
    /// <summary>
    /// Base for options screens. A subclass supplies MenuStackId and ProviderName and overrides the
    /// hooks; the base wires controllers, menus, filters and commands.
    /// </summary>
    public abstract class OptionsViewControl : SkinableScreenControl
    {
        protected InvokeQueue workQueue = new InvokeQueue();
        protected const int ScrollIntoViewWorkId = 100;
        /// <summary>
        /// Exposed through Provider, whose setter disposes whatever provider it replaces.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Passed to CreateStack in the Menus setter to choose which menu stack the options view
        /// shows.
        /// </summary>
        protected abstract string MenuStackId { get; }

        /// <summary>
        /// Prefixes every event this control registers and fires. It is read from the base
        /// constructor through RegisterInterfaces, so an override must not depend on state that the
        /// derived constructor sets up.
        /// </summary>
        protected abstract string ProviderName { get; }

        /// <summary>
        /// Events are registered first, and both filter collections are created here, so the later
        /// sync methods never meet a null collection.
        /// </summary>
        public OptionsViewControl()
        {
            RegisterInterfaces();

            // Button.ClickEvent is shared by every ButtonBase, so clicks from toggle buttons or
            // check boxes also bubble here and reach DoButtonClick with a null button.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(Button_Click));

            ColumnFilters = new ObservableCollection<PlaybackViewColumnsFilterButtonViewModel>();
            OptionFilters = new ObservableCollection<leftSideItems>();

            CommandBindings.Add(new CommandBinding(SelectOptionsFilter, SelectOptionsFilterExecuted));
            CommandBindings.Add(new CommandBinding(AddFilter, AddFilterExecuted));
            CommandBindings.Add(new CommandBinding(ToggleShape, ToggleShapeExecuted));
        }
        /// <summary>
        /// Each name is ProviderName plus a suffix; for a ProviderName of "X" the first becomes
        /// "X.CuePropertySelected". The MenuItemModels and HandleOptions names carry no prefix
        /// because SyncOptionFilters and SelectOptionsFilterExecuted fire them under those exact
        /// names.
        /// </summary>
        protected virtual void RegisterInterfaces()
        {
            Provider.TryRegisterEvent(ProviderName + ".CuePropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".TimesPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".OptionsPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".CurvePropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".AutoloadPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".LegendPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".TimecodePropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".SpeedMultiplierPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".CueSelected");
            Provider.TryRegisterEvent(ProviderName + ".BlankSpaceSelected");
            Provider.TryRegisterEvent(ProviderName + ".SelectAll");
            Provider.TryRegisterEvent(ProviderName + ".DeSelectAll");
            Provider.TryRegisterEvent(ProviderName + ".OpenAutoLoadTimes.Click");
            Provider.TryRegisterEvent(ProviderName + ".OpenShapeView.Click");
            Provider.TryRegisterEvent(ProviderName + ".OpenPixelEffectView.Click");
            Provider.TryRegisterEvent(ProviderName + ".MacroLinksPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".MoveInDarkPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".MoveInDarkInhibitPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".TrackingModePropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".DisabledPropertySelected");


            Provider.TryRegisterEvent(ProviderName + ".LinkPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".LinkOffsetPropertySelected");
            Provider.TryRegisterEvent(ProviderName + ".SelectPlaybackViewFilter");
            Provider.TryRegisterEvent(ProviderName + ".SetBlockedShape");

            Provider.TryRegisterEvent("MenuItemModels.BeginEditMenuProperty");
            Provider.TryRegisterEvent("MenuItemModels.BeginEditTextMenuProperty");
            Provider.TryRegisterEvent("MenuItemModels.FinishEditMenuProperty");

            Provider.TryRegisterEvent("HandleOptions.ResetGroupFilter");
            Provider.TryRegisterEvent("HandleOptions.SetGroupFilter");
        }

        /// <summary>
        /// Plain holder with no subscriptions; Dispose clears it.
        /// </summary>
        private HandleController handles;
        public HandleController Handles
        {
            get
            {
                return handles;
            }
            set
            {
                if (handles != value)
                {
                    handles = value;
                }
            }
        }

        private PlaybackController playbacks;
        public PlaybackController Playbacks
        {
            get
            {
                return playbacks;
            }
            set
            {
                // The order matters here. The handler is unhooked from the old controller first,
                // then the new one is passed to CueViewModel and PlaybackView, and only then is it
                // hooked, so a replaced or cleared controller never calls OnPlaybackDeleted again.
                if (playbacks != value)
                {
                    if (playbacks != null)
                    {
                        playbacks.PlaybackDeleted -= OnPlaybackDeleted;
                    }

                    playbacks = value;
                    CueViewModel.SetPlaybackController(playbacks);

                    // Clearing Playbacks also clears PlaybackView, which detaches FiltersChanged.
                    PlaybackView = (playbacks != null) ? playbacks.PlaybackView : null;

                    if (playbacks != null)
                    {
                        playbacks.PlaybackDeleted += OnPlaybackDeleted;
                    }
                }
            }
        }


        private PlaybackViewController playbackView;
        public PlaybackViewController PlaybackView
        {
            get
            {
                return playbackView;
            }
            // There is no equality check, so assigning the same controller again unhooks and
            // rehooks it, which still leaves exactly one subscription.
            set
            {
                if (playbackView != null)
                {
                    playbackView.FiltersChanged -= OnFiltersLibraryChanged;
                }

                playbackView = value;

                if (playbackView != null)
                {
                    playbackView.FiltersChanged += OnFiltersLibraryChanged;
                }
            }
        }



        private PaletteController palettes;
        public PaletteController Palettes
        {
            get
            {
                return palettes;
            }
            set
            {
                if (palettes != value)
                {
                    palettes = value;
                    CueViewModel.SetPaletteController(palettes);
                }
            }
        }

        private IconController icons;
        public IconController Icons
        {
            get
            {
                return icons;
            }
            set
            {
                if (icons != value)
                {
                    icons = value;
                    CueViewModel.SetIconController(icons);
                }
            }
        }

        /// <summary>
        /// Hook raised by the current PlaybackController's PlaybackDeleted event; it is empty in
        /// the base.
        /// </summary>
        protected virtual void OnPlaybackDeleted(object sender, EventArgs e)
        {
        }

        private UserMacroController macros;
        public UserMacroController Macros
        {
            get
            {
                return macros;
            }
            set
            {
                if (macros != value)
                {
                    macros = value;
                    CueViewModel.SetMacroController(macros);
                }
            }
        }

        private ShapeEditor shapes;
        public ShapeEditor Shapes
        {
            get
            {
                return shapes;
            }
            set
            {
                if (shapes != value)
                {
                    shapes = value;
                    CueViewModel.SetShapeEditor(shapes);
                }
            }
        }

        protected virtual void SyncPlaybackOptionsViewMenu()
        {
        }

        protected virtual void OnSyncPlaybackOptionsViewMenu()
        {

        }

        private SteppedPlaybackStateInfo steppedPlaybackInfo;
        protected SteppedPlaybackStateInfo SteppedPlaybackStateInfo
        {
            get
            {
                return steppedPlaybackInfo;
            }
            // Moves the LivePlaybackInfoUpdated subscription to the new info object and does
            // nothing when the same object is assigned again.
            set
            {
                if (steppedPlaybackInfo != value)
                {
                    if (steppedPlaybackInfo != null)
                    {
                        steppedPlaybackInfo.LivePlaybackInfoUpdated -= steppedPlaybackInfo_LivePlaybackInfoUpdated;
                    }

                    steppedPlaybackInfo = value;


                    if (steppedPlaybackInfo != null)
                    {
                        steppedPlaybackInfo.LivePlaybackInfoUpdated += steppedPlaybackInfo_LivePlaybackInfoUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// The bool payload is ignored; only the virtual hook is called.
        /// </summary>
        void steppedPlaybackInfo_LivePlaybackInfoUpdated(object sender, EventArgs<bool> e)
        {
            DoSteppedPlaybackInfo_LivePlaybackInfoUpdated();
        }

        protected virtual void DoSteppedPlaybackInfo_LivePlaybackInfoUpdated()
        {
        }

        protected virtual void OnClearInfo()
        {
        }


        protected ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }
            // Disposes the current provider before replacing it, so Dispose's Provider = null
            // disposes the provider created by the field initializer.
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }

                actionProvider = value;
            }
        }

        private MenuManager menus;
        public MenuManager Menus
        {
            get
            {
                return menus;
            }
            // On a change the old options menu view model is unhooked, disposed and dropped. That
            // teardown runs only when a previous MenuManager existed, because that is when the
            // view model was created.
            set
            {
                if (menus != value)
                {
                    if (menus != null)
                    {
                        PlaybackOptionsMenuViewModel.ItemsUpdated -= optionsStack_ItemsUpdated;
                        PlaybackOptionsMenuViewModel.Dispose();
                        PlaybackOptionsMenuViewModel = null;
                    }

                    menus = value;

                    if (menus != null)
                    {
                        // The menu view model starts hidden, and its stack is built from the new
                        // manager using MenuStackId.
                        PlaybackOptionsMenuViewModel = new WindowTouchMenuViewModel() { IsVisible = false };
                        PlaybackOptionsMenuViewModel.CreateStack(menus, MenuStackId);
                        PlaybackOptionsMenuViewModel.ItemsUpdated += optionsStack_ItemsUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// The work is posted with BeginInvoke so it runs later on the control's dispatcher, where
        /// the bound OptionFilters collection can be changed. An invalid current filter leads to
        /// PopOptionsView instead of a resync.
        /// </summary>
        void optionsStack_ItemsUpdated(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (IsCurrentOptionFilterValid())
                {
                    SyncOptionFilters();
                }
                else
                {
                    PopOptionsView();
                }
            }));
        }

        /// <summary>
        /// In the base this is always true, so the base control resyncs and never pops.
        /// </summary>
        protected virtual bool IsCurrentOptionFilterValid()
        {
            return true;
        }

        protected virtual void PopOptionsView()
        {

        }

        public static readonly DependencyProperty PlaybackOptionsMenuViewModelProperty = DependencyProperty.Register("PlaybackOptionsMenuViewModel", typeof(WindowTouchMenuViewModel), typeof(OptionsViewControl), new UIPropertyMetadata(null));

        public WindowTouchMenuViewModel PlaybackOptionsMenuViewModel
        {
            get { return (WindowTouchMenuViewModel)GetValue(PlaybackOptionsMenuViewModelProperty); }
            set { SetValue(PlaybackOptionsMenuViewModelProperty, value); }
        }

        /// <summary>
        /// Does nothing until a MenuManager has produced PlaybackOptionsMenuViewModel.
        /// </summary>
        protected void SyncOptionFilters()
        {
            if (PlaybackOptionsMenuViewModel != null)
            {
                // Sync Main Filters
                var allGroups = PlaybackOptionsMenuViewModel.Stack.CurrentMenu.Groups.Where(group => group.HasChildren && group.ShowMenuItem(false));

                OptionFilters.SyncModels(allGroups.OrderBy(group => group.SortIndex), (@group, model) =>
                    {
                        // Line breaks in captions become spaces, so "Move\nIn Dark" shows as "Move
                        // In Dark" on the button.
                        var captionText = @group.Caption.CaptionText != null ? @group.Caption.CaptionText.Replace("\n", " ") : string.Empty;
                        var stackId = PlaybackOptionsMenuViewModel.Stack != null ? PlaybackOptionsMenuViewModel.Stack.Id : string.Empty;
                        var childItems = @group.ChildMenuItems;
                        model.SyncData(PlaybackOptionsMenuViewModel, stackId, null, @group.Id, captionText, childItems, PlaybackOptionsMenuViewModel.Stack.GroupFilterId);
                    });

                // Every resync, whether from ItemsUpdated or from selecting a group, ends by
                // firing FinishEditMenuProperty and closing the menu's pop-ups.
                Menus.Executor.BeginFireEvent("MenuItemModels.FinishEditMenuProperty");
                PlaybackOptionsMenuViewModel.CloseAllOtherPopUps(null);
            }
        }

        public static RoutedUICommand SelectOptionsFilter = new RoutedUICommand("Select Options Filter", "SelectOptionsFilter", typeof(OptionsViewControl));
        /// <summary>
        /// Only a MenuItemGroupViewModel parameter is acted on; anything else is ignored. After
        /// SetGroupFilter is fired, the groups are resynced right away rather than waiting for
        /// ItemsUpdated.
        /// </summary>
        private void SelectOptionsFilterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var clickedButton = e.Parameter as MenuItemGroupViewModel;
            if (clickedButton != null)
            {
                Menus.Executor.BeginFireEvent("HandleOptions.SetGroupFilter", new ActionParameter("groupFilter", clickedButton.GroupId));
                SyncOptionFilters();
            }
        }

        public static RoutedUICommand AddFilter = new RoutedUICommand("Add Filter", "AddFilter", typeof(OptionsViewControl));
        /// <summary>
        /// A single static handle with filter id -1, shared by every instance. AddFilterExecuted
        /// sends it as the id, the handle and a one-item handle list.
        /// </summary>
        protected static PlaybackViewFilterHandle dropfilter = new PlaybackViewFilterHandle(-1);
        private void AddFilterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent(ProviderName + ".SelectPlaybackViewFilter",
              new ActionParameter("filterId", dropfilter.FilterId),
              new ActionParameter("handle", dropfilter),
              new ActionParameter("handles", dropfilter.ToEnumerable())
              );
        }

        /// <summary>
        /// OriginalSource is the control that raised Click, so it is null here unless that control
        /// is a Button.
        /// </summary>
        protected void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;

            DoButtonClick(button);
        }

        protected virtual void DoButtonClick(Button button)
        {
        }

        /// <summary>
        /// The event name is built from the button name, so "OpenShapeView" yields ProviderName +
        /// ".OpenShapeView.Click", one of the names RegisterInterfaces registers.
        /// </summary>
        protected void RaiseButtonClickEvent(string button, PlaybackCueHandle handle)
        {
            ContextExecutor.FireEvent(
                string.Format(ProviderName + ".{0}.Click", button), new ActionParameter("handle", handle));
        }

        public static RoutedUICommand ToggleShape = new RoutedUICommand("Toggle Shape", "ToggleShape", typeof(OptionsViewControl));
        /// <summary>
        /// CheckBox toggles before it runs its command, so IsChecked already holds the new state.
        /// The shape is sent as blocked when the box ends up unchecked and unblocked when it ends
        /// up checked.
        /// </summary>
        private void ToggleShapeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var sourceControl = e.OriginalSource as CheckBox;
            var shapeModel = e.Parameter as CueShapeViewModel;
            if (shapeModel != null)
            {
                ContextExecutor.FireEvent(ProviderName + ".SetBlockedShape",
                    new ActionParameter("playbackId", shapeModel.CueHandle.PlaybackId),
                    new ActionParameter("cueId", shapeModel.CueHandle.CueId),
                    new ActionParameter("shapeId", shapeModel.ShapeInfo.Id),
                    new ActionParameter("blocked", !sourceControl.IsChecked));
            }
        }


        /// <summary>
        /// Filter library changes may be raised off the UI thread, so the column resync is queued
        /// on the dispatcher.
        /// </summary>
        private void OnFiltersLibraryChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new VoidHandler(SyncColumnFilters));
        }

        /// <summary>
        /// Must run on the dispatcher thread, otherwise it throws. A key that is absent leaves its
        /// property unchanged. Controller keys are read with "as", so a wrong type becomes null.
        /// MenuManager, DisplayHalo, SelectedFilterId and SelectedFilterText use direct casts, so a
        /// wrong type throws, and a null value also throws for the two value types.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            if (!Dispatcher.CheckAccess())
                throw new InvalidOperationException("Override must test Access before calling this base method");

            if (Properties != null)
            {
                base.OnPropertiesChanged();

                if (Properties.ContainsKey("IconController"))
                {
                    Icons = Properties["IconController"].Value as IconController;
                }

                if (Properties.ContainsKey("PlaybackController"))
                {
                    // Setting Playbacks before SelectedFilterId means PlaybackView is already in
                    // place when the selection change resyncs the column filters.
                    Playbacks = Properties["PlaybackController"].Value as PlaybackController;
                }

                if (Properties.ContainsKey("PaletteController"))
                {
                    Palettes = Properties["PaletteController"].Value as PaletteController;
                }

                if (Properties.ContainsKey("MacroController"))
                {
                    Macros = Properties["MacroController"].Value as UserMacroController;
                }

                if (Properties.ContainsKey("ShapeEditor"))
                {
                    Shapes = Properties["ShapeEditor"].Value as ShapeEditor;
                }

                if (Properties.ContainsKey("MenuManager"))
                {
                    Menus = (MenuManager)Properties["MenuManager"].Value;
                }

                if (Properties.ContainsKey("HandleController"))
                {
                    Handles = Properties["HandleController"].Value as HandleController;
                }

                if (Properties.ContainsKey("DisplayHalo"))
                {
                    DisplayHalo = (bool)Properties["DisplayHalo"].Value;
                }


                if (Properties.ContainsKey("SelectedFilterId"))
                {
                    // Unlike DisplayHalo, this setter resyncs immediately rather than through the
                    // dispatcher.
                    SelectedFilterId = (int)Properties["SelectedFilterId"].Value;
                }

                if (Properties.ContainsKey("SelectedFilterText"))
                {
                    SelectedFilterText = (string)Properties["SelectedFilterText"].Value;
                }
            }
        }

        private bool displayHalo = false;
        /// <summary>
        /// A change queues a column resync, so every filter button's ShowHalo follows the new
        /// value.
        /// </summary>
        public bool DisplayHalo
        {
            get
            {
                return displayHalo;
            }
            set
            {
                if (displayHalo != value)
                {
                    displayHalo = value;
                    Dispatcher.BeginInvoke(new VoidHandler(SyncColumnFilters));
                }
            }
        }

        /// <summary>
        /// IsDisposed is set first. Clearing Provider disposes it, and clearing Handles, Playbacks
        /// and Menus detaches their events and disposes the options menu view model before the base
        /// dispose runs.
        /// </summary>
        public override void Dispose()
        {
            IsDisposed = true;
            Provider = null;
            Handles = null;
            Playbacks = null;
            Menus = null;
            base.Dispose();
        }

        /// <summary>
        /// -1 is the starting value, and SyncColumnFilters compares each filter's FilterId against
        /// it to decide which button is selected.
        /// </summary>
        private int selectedFilterId = -1;
        private int SelectedFilterId
        {
            get
            {
                return selectedFilterId;
            }
            set
            {
                if (selectedFilterId != value)
                {
                    selectedFilterId = value;
                    SyncColumnFilters();
                }
            }
        }

        public static readonly DependencyProperty SelectedFilterTextProperty = DependencyProperty.Register("SelectedFilterText", typeof(string), typeof(OptionsViewControl), new PropertyMetadata(string.Empty));

        public string SelectedFilterText
        {
            get { return (string)GetValue(SelectedFilterTextProperty); }
            set { SetValue(SelectedFilterTextProperty, value); }
        }

        public static readonly DependencyProperty ColumnFiltersProperty = DependencyProperty.Register("ColumnFilters", typeof(ObservableCollection<PlaybackViewColumnsFilterButtonViewModel>), typeof(OptionsViewControl), new PropertyMetadata(null));

        public ObservableCollection<PlaybackViewColumnsFilterButtonViewModel> ColumnFilters
        {
            get { return (ObservableCollection<PlaybackViewColumnsFilterButtonViewModel>)GetValue(ColumnFiltersProperty); }
            set { SetValue(ColumnFiltersProperty, value); }
        }

        /// <summary>
        /// Brings ColumnFilters into line with PlaybackView.GetAllFiltersOrdered and sets each
        /// model's icons, handle, selection and halo. For example, with SelectedFilterId 3 only the
        /// button for filter 3 is Selected, and with DisplayHalo true every button shows
        /// HandleHaloView.Custom.
        /// </summary>
        protected void SyncColumnFilters()
        {
            if (PlaybackView != null)
            {
                ColumnFilters.SyncModels(PlaybackView.GetAllFiltersOrdered(), (handle, model) =>
                {
                    model.IconController = Icons;
                    model.Handle = handle;
                    model.Selected = (handle.FilterId == SelectedFilterId);
                    model.ShowHalo = (DisplayHalo) ? HandleHaloView.Custom : HandleHaloView.None;
                });
            }
            else
            {
                // Without a PlaybackView the buttons are disposed and removed rather than left
                // pointing at old handles.
                ColumnFilters.DisposeAndClear();
            }
        }

        public static readonly DependencyProperty OptionFiltersProperty = DependencyProperty.Register("OptionFilters", typeof(ObservableCollection<leftSideItems>), typeof(OptionsViewControl), new PropertyMetadata(null));

        public ObservableCollection<leftSideItems> OptionFilters
        {
            get { return (ObservableCollection<leftSideItems>)GetValue(OptionFiltersProperty); }
            set { SetValue(OptionFiltersProperty, value); }
        }

        public static readonly DependencyProperty ShowDropZonesProperty = DependencyProperty.Register("ShowDropZones", typeof(bool), typeof(OptionsViewControl), new UIPropertyMetadata(false));

        public bool ShowDropZones
        {
            get { return (bool)GetValue(ShowDropZonesProperty); }
            set { SetValue(ShowDropZonesProperty, value); }
        }
    }
}
