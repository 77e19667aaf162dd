/*
 * Mirrors one Handle entity into change-notifying properties for a touch screen: selection state,
 * legend, icon, halo, location, user number, stream flags, fader mimics and key-profile mode
 * names. Assigning Handle unsubscribes from the previous handle and its info object, subscribes to
 * the new ones, and pulls current state at once through OnInfoUpdated and OnSelectionStateChanged.
 * Each later info update fans out into the Fill methods, and each key-profile change sets a fader
 * mode map that rebuilds the Fader mimics. Icon changes are marshalled onto the dispatcher
 * captured in the constructor. Subclasses extend the virtual hooks, such as GetDashboardItems,
 * GetFaderLevel and the Fill methods.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Screens.Touch.Helper;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Threading;

namespace Weltezo.Screens.Touch.ViewModels
{
    public class HandleViewModel : ViewModelBase
    {
        /// <summary>
        /// Shown as Location when the handle is in an unassigned group. It is also the initial
        /// Location.
        /// </summary>
        protected const string DisabledPhrase = "-";

        Handle handle;
        StateInfo infoObject;
        /// <summary>
        /// Captured from the constructing thread. OnIconUpdated calls VerifyAccess on it, so icon
        /// work must run on that thread.
        /// </summary>
        protected Dispatcher dispatcher;
        /// <summary>
        /// When true, each info update also rebuilds DashboardItems. Otherwise the dashboard keeps
        /// its last contents, which start as an empty array.
        /// </summary>
        public bool LoadDashboard = false;

        HandleController controller = null;
        HandleHaloView showHalo = HandleHaloView.Custom;
        HandleState selectionState = HandleState.Normal;
        bool previewMarqueeTouched = false;
        bool selected = false;
        bool highlighted = false;
        bool lowlighted = false;
        bool active = false;
        bool abLoaded = false;
        bool blindLoaded = false;
        bool enabled = false;
        HandleViewModel shadowedHandle = null;
        bool activeOnOtherPage = false;
        int iconId = 0;
        WpfIconStateInfo iconInfo = null;
        ImageSource iconSource = null;
        AcwUserNumber userNumber;
        int titanId = 0;
        ProfileController keyProfileController = null;
        IHandleFaderModeMap faderModeMap = null;

        /// <summary>
        /// One shared instance, added to the dashboard whenever ABLoaded is true.
        /// </summary>
        [UseTranslatableString(DashboardItem.TranslationContext, "Scene")]
        private static readonly DashboardItem DashboardAB = new DashboardItem(DashboardItem.ItemType.InStreamAB, "Scene");
        /// <summary>
        /// Captures each capital letter so FillLocation can put a space before it. For example,
        /// "MainPlaybacks" becomes " Main Playbacks", and Trim then removes the leading space.
        /// </summary>
        protected static Regex UppserCasePattern = new Regex("([A-Z])", RegexOptions.Compiled);
        public DashboardItem[] DashboardItems
        {
            get => dashboardItems;
            set
            {
                dashboardItems = value;
                OnPropertyChanged(nameof(DashboardItems));
            }
        }
        /// <summary>
        /// Highest priority comes first. For example, an InStreamBlind item (7) sorts before
        /// InStreamAB (6), and that sorts before AssignmentDescriptor (0). OrderByDescending is
        /// stable, so items with equal priority keep the order GetDashboardItems produced.
        /// </summary>
        protected void FillDashboard()
        {
            DashboardItems = GetDashboardItems().OrderByDescending(i => i.Priority).ToArray();
        }

        /// <summary>
        /// The base list holds at most the AB item. Overrides can add more items before
        /// FillDashboard sorts them.
        /// </summary>
        protected virtual List<DashboardItem> GetDashboardItems()
        {
            var result = new List<DashboardItem>();

            if (ABLoaded)
            {
                result.Add(DashboardAB);
            }

            return result;
        }
        DashboardItem[] dashboardItems = new DashboardItem[0];

        /// <summary>
        /// A dashboard entry: a translated description, an optional value suffix, and a priority
        /// that sets its place in the sorted list.
        /// </summary>
        public class DashboardItem
        {
            public const string TranslationContext = "EditorScreen.Dashboard";
            public enum ItemType : int
            {
                AssignmentDescriptor = 0,
                TimecodeDescriptorEnabled = 1,
                TimecodeDescriptorDisabled = 2,
                ModeDisabled = 3,
                ModeAlert = 4,
                ModeWarning = 5,
                InStreamAB = 6,
                InStreamBlind = 7,
                InManualFade = 8
            }
            /// <summary>
            /// Priority does not follow the enum order. InManualFade (8) ranks 5, below InStreamAB,
            /// and both timecode types share 1. A value outside the enum falls through to -1.
            /// </summary>
            protected static int GetPriorityForType(ItemType type)
            {
                switch (type)
                {
                    case ItemType.AssignmentDescriptor:
                        return 0;
                    case ItemType.TimecodeDescriptorEnabled:
                        return 1;
                    case ItemType.TimecodeDescriptorDisabled:
                        return 1;
                    case ItemType.ModeDisabled:
                        return 2;
                    case ItemType.ModeAlert:
                        return 3;
                    case ItemType.ModeWarning:
                        return 4;
                    case ItemType.InManualFade:
                        return 5;
                    case ItemType.InStreamAB:
                        return 6;
                    case ItemType.InStreamBlind:
                        return 7;
                }
                return -1;
            }
            /// <summary>
            /// Derives the priority from the type, so callers only need the explicit-priority
            /// overload to override the ranking.
            /// </summary>
            public DashboardItem(ItemType type, string description, string value = null) : this(type, GetPriorityForType(type), description, value) { }
            protected string ValueString = string.Empty;
            /// <summary>
            /// A non-null value gets a leading space, so ItemText reads as description, space,
            /// value. A null value leaves the suffix empty, while an empty string still adds a
            /// trailing space.
            /// </summary>
            public DashboardItem(ItemType type, int priority, string description, string value = null) 
            {
                Type = type;
                Priority = priority;
                DescriptionText = new Translate(TranslationContext, description);
                if(value != null)
                {
                    ValueString = " " + value;
                }
            }
            protected Translate DescriptionText;
            public string ItemText => DescriptionText.Display + ValueString;
            public ItemType Type { get; protected set; }
            public int Priority { get; private set; }
        }
        /// <summary>
        /// One fader mimic: its level per output stream, its mode, and a short label for that mode.
        /// Mode and label are fixed at construction.
        /// </summary>
        public class Fader : INotifyPropertyChanged
        {
            protected StreamValueMultiplexer<float> level;
            public float LiveLevel => level[AcwOutputStream.Live];


            public float ABLevel => level[AcwOutputStream.AB];

            public float MaxLevel => level.Maximum;


            public StreamValueMultiplexer<float> Level
            {
                get => level;
                set
                {
                    // LiveLevel, ABLevel and MaxLevel all read from level. They are therefore
                    // notified together, and only when the new multiplexer differs from the
                    // current one.
                    if (!level.Equals(ref value))
                    {
                        level = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Level)));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LiveLevel)));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ABLevel)));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxLevel)));
                    }
                }
            }
            public string Description { get; protected set; }

            public HandleFaderMode Mode { get; protected set; }
            public Fader(StreamValueMultiplexer<float> level, HandleFaderMode mode)
            {
                Level = level;
                Mode = mode;
                // Because the label is computed once here, a mode change needs a new Fader.
                // RebuildFaders does this.
                Description = DescribeFaderMode(mode);
            }
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Nothing maps to an empty label. Any mode not listed shows "?".
            /// </summary>
            static protected string DescribeFaderMode(HandleFaderMode mode)
            {
                switch (mode)
                {
                    case HandleFaderMode.Crossfade:
                        return "XFade";
                    case HandleFaderMode.ManualCrossfade:
                        return "Manual";
                    case HandleFaderMode.EffectSpeed:
                        return "FX Rate";
                    case HandleFaderMode.Level:
                        return "Level";
                    case HandleFaderMode.Nothing:
                        return "";

                }
                return "?";
            }
        }
        string notes = string.Empty;
        protected string legend = string.Empty;
        Color halo = Colors.Transparent;
        int index = -1;
        PreviewState previewSelected = PreviewState.Inactive;
        /// <summary>
        /// Controls whether the Handle setter registers and deregisters this object as an info
        /// client. Keep it unchanged while a handle is attached, so each deregistration matches an
        /// earlier registration.
        /// </summary>
        bool infoSubscriptionRequired = true;

        /// <summary>
        /// Serialises adding and removing Info_Updated on the info object during handle swaps.
        /// </summary>
        object handleChangedLock = new object();

        /// <summary>
        /// Zero-based page numbers, kept free of duplicates and sorted ascending by
        /// SetActiveOnOtherPages.
        /// </summary>
        protected List<int> activeOnOtherPagesList = new List<int>();
        string activeElsewherePages = string.Empty;
        string handleName = string.Empty;
        string location = DisabledPhrase;
        string secondaryNumberText = string.Empty;
        string flashModeName = string.Empty;
        string swopModeName = string.Empty;
        Fader[] faderMimics = new Fader[0];
        /// <summary>
        /// The selection id set here is the default that OnSelectionStateChanged passes to
        /// GetSelected and GetPreviewSelected.
        /// </summary>
        public HandleViewModel()
        {
            dispatcher = Dispatcher.CurrentDispatcher;

            SelectionId = "ProgrammerSelection";
        }

        private void handle_SelectionStateChanged(object sender, EventArgs e)
        {
            OnSelectionStateChanged();
        }

        /// <summary>
        /// Copies all the flags first and calls SetHandleState last, because GetHandleState reads
        /// those flags. With no handle, nothing changes. Lowlighted is not touched here.
        /// </summary>
        protected virtual void OnSelectionStateChanged()
        {
            if (handle != null)
            {
                RefreshStreamFlags();
                Active = handle.Active;
                Highlighted = handle.Highlighted;
                Enabled = handle.Enabled;
                Selected = handle.GetSelected(SelectionId);
                PreviewSelected = handle.GetPreviewSelected(SelectionId);
                SetHandleState();
            }
        }

        /// <summary>
        /// StreamStateChange holds a single stream, so at most one of ABLoaded and BlindLoaded is
        /// true after this call.
        /// </summary>
        protected void RefreshStreamFlags()
        {
            if (handle != null) {
                ABLoaded = handle.StreamStateChange == AcwOutputStream.AB;
                BlindLoaded = handle.StreamStateChange == AcwOutputStream.Blind;
            }
        }


        private void handle_ContentChanged(object sender, EventArgs e)
        {
            OnContentChanged();
        }

        private void handle_HandleMoved(object sender, EventArgs e)
        {
            OnHandleMoved();
        }

        /// <summary>
        /// Refreshes only Enabled and Index; the other properties wait for info or selection
        /// events.
        /// </summary>
        protected virtual void OnContentChanged()
        {
            if (Handle != null)
            {
                Enabled = Handle.Enabled;
                Index = Handle.Index;
            }
        }

        protected virtual void OnHandleMoved()
        {
            FillLocation();
        }

        private void Info_Updated(object sender, EventArgs e)
        {
            OnInfoUpdated();
        }

        /// <summary>
        /// The event may arrive on any thread, so OnIconUpdated is always posted to the captured
        /// dispatcher rather than called directly.
        /// </summary>
        private void IconInfo_Updated(object sender, EventArgs e)
        {
            dispatcher.BeginInvoke(new VoidHandler(OnIconUpdated));
        }


        /// <summary>
        /// The order matters. RefreshStreamFlags runs before FillDashboard because
        /// GetDashboardItems reads ABLoaded. UpdateFaders only refreshes the levels of existing
        /// mimics and does not rebuild them.
        /// </summary>
        protected virtual void OnInfoUpdated()
        {
            if(Handle != null)
            {
                Notes = Handle.GetNotesDescription();
                HandleName = Handle.HandleName;
                FillLegend(); //must come before FillIcon     
                FillIcon();
                FillHalo();
                FillUserNumber();
                FillLocation();
                RefreshStreamFlags();
                UpdateFaders();
                if(LoadDashboard)
                {
                    FillDashboard();
                }

            }
        }

        /// <summary>
        /// A new controller can resolve page names differently, so Location is recomputed whenever
        /// the controller changes.
        /// </summary>
        public HandleController Controller
        {
            get => controller;
            set
            {
                if (controller != value)
                {
                    controller = value;
                    FillLocation();
                }
            }
        }

        /// <summary>
        /// With no Controller, Location keeps its previous value. Otherwise the group name is
        /// spaced, the page name is taken from the controller, and the one-based index is padded to
        /// three digits. For example, group "MainPlaybacks" with index 4 gives "Main Playbacks,
        /// &lt;page&gt;.005".
        /// </summary>
        public virtual void FillLocation()
        {
            if(Controller != null)
            {
                if (handle != null && !UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group))
                {
                    var userGroupName = UppserCasePattern.Replace(handle.Group, " $1").Trim();
                    var pageName = Controller[handle.Group].GetPageName(handle.Page, HandleGroup.PageNameFormat.LabelAndLegend);
                    Location = string.Format("{0}, {1}.{2:000}", userGroupName, pageName, handle.Index + 1);
                }
                else
                {
                    Location = DisabledPhrase;
                }
            }
        }


        /// <summary>
        /// Throws if called off the dispatcher thread. With no handle, IconSource is left as it
        /// was. Setting IconSource also re-notifies Legend.
        /// </summary>
        protected virtual void OnIconUpdated()
        {
            dispatcher.VerifyAccess();
            if (Handle != null)
            {
                if (IconInfo != null && IconInfo.IconData != null)
                {
                    IconSource = iconInfo.IconData.ImageSource;
                }
                else
                {
                    IconSource = null;
                }
            }
        }

        public string Notes
        {
            get => notes;
            set
            {
                if (notes != value)
                {
                    notes = value;
                    OnPropertyChanged(nameof(Notes));
                }
            }
        }

        /// <summary>
        /// The legend text is hidden while an icon image is shown. The stored value is kept, so it
        /// reappears when IconSource returns to null.
        /// </summary>
        public virtual string Legend
        {
            get => IconSource == null ? legend : string.Empty;
            set
            {
                if (legend != value)
                {
                    legend = value;
                    OnPropertyChanged(nameof(Legend));
                }
            }
        }

        /// <summary>
        /// GetDescription(true) supplies the text. Clearing the handle empties the legend.
        /// </summary>
        protected virtual void FillLegend()
        {
            if (Handle != null)
            {
                Legend = Handle.GetDescription(true);
            }
            else
            {
                Legend = string.Empty;
            }
        }

        public Color Halo
        {
            get => halo;
            set
            {
                if (halo != value)
                {
                    halo = value;
                    OnPropertyChanged(nameof(Halo));
                }
            }
        }

        /// <summary>
        /// Changing the halo view recomputes Halo at once, using the handle's colour for that view.
        /// </summary>
        public HandleHaloView ShowHalo
        {
            get => showHalo;
            set
            {
                if (showHalo != value)
                {
                    showHalo = value;
                    OnPropertyChanged(nameof(ShowHalo));
                    FillHalo();
                }
            }
        }

        /// <summary>
        /// With no handle, Halo keeps its last colour.
        /// </summary>
        protected virtual void FillHalo()
        {
            if (Handle != null)
            {
                Halo = handle.GetHaloColour(ShowHalo).ToWpfColour();
            }
        }

        public StateInfo Info => infoObject;


        public int Index
        {
            get => index;

            set
            {
                if (index != value)
                {
                    index = value;
                    OnPropertyChanged(nameof(Index));
                }
            }
        }



        /// <summary>
        /// Writes through SelectionState so bindings are notified only when the state actually
        /// changes.
        /// </summary>
        protected void SetHandleState()
        {
            var state = GetHandleState();
            SelectionState = state;
        }
        /// <summary>
        /// The checks run in precedence order, and the first match wins. For example, a handle that
        /// is both Highlighted and Selected reports Highlighted, and a preview-selected one
        /// outranks plain Selected. Setting Selected, Active, Highlighted or PreviewSelected
        /// directly does not rerun this method; OnSelectionStateChanged and PreviewMarqueeTouched
        /// do.
        /// </summary>
        protected virtual HandleState GetHandleState()
        {
            HandleState state;
            if (Highlighted)
            {
                state = HandleState.Highlighted;
            }
            else if (PreviewSelected == PreviewState.Selected)
            {
                state = HandleState.PreviewSelected;
            }
            else if (PreviewSelected == PreviewState.DeSelected)
            {
                state = HandleState.PreviewDeSelected;
            }
            else if (PreviewMarqueeTouched)
            {
                state = HandleState.PreviewInMarquee;
            }
            else if (Selected)
            {
                state = HandleState.Selected;
            }
            else if (Active)
            {
                state = HandleState.Active;
            }
            else
            {
                state = HandleState.Normal;
            }
            return state;
        }

        public HandleState SelectionState
        {
            get => selectionState;
            set
            {
                if (selectionState != value)
                {
                    selectionState = value;
                    OnPropertyChanged(nameof(SelectionState));
                }
            }
        }

        /// <summary>
        /// Unlike the other flags, this setter recomputes SelectionState immediately.
        /// </summary>
        public bool PreviewMarqueeTouched
        {
            get => previewMarqueeTouched;
            set
            {
                if (previewMarqueeTouched != value)
                {
                    previewMarqueeTouched = value;
                    SetHandleState();
                    OnPropertyChanged(nameof(PreviewMarqueeTouched));
                }
            }
        }

        public bool Selected
        {
            get => selected;

            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged(nameof(Selected));
                }
            }
        }

        public PreviewState PreviewSelected
        {
            get => previewSelected;
            set
            {
                if (previewSelected != value)
                {
                    previewSelected = value;
                    OnPropertyChanged(nameof(PreviewSelected));
                }
            }
        }

        public bool Highlighted
        {
            get => highlighted;
            set
            {
                if (highlighted != value)
                {
                    highlighted = value;
                    OnPropertyChanged(nameof(Highlighted));
                }
            }
        }

        public bool Lowlighted
        {
            get => lowlighted;
            set
            {
                if (lowlighted != value)
                {
                    lowlighted = value;
                    OnPropertyChanged(nameof(Lowlighted));
                }
            }
        }

        public bool Active
        {
            get => active;

            set
            {
                if (active != value)
                {
                    active = value;
                    OnPropertyChanged(nameof(Active));
                }
            }
        }

        public bool ABLoaded
        {
            get => abLoaded;

            set
            {
                if (abLoaded != value)
                {
                    abLoaded = value;
                    OnPropertyChanged(nameof(ABLoaded));
                }
            }
        }

        public bool BlindLoaded
        {
            get => blindLoaded;

            set
            {
                if (blindLoaded != value)
                {
                    blindLoaded = value;
                    OnPropertyChanged(nameof(BlindLoaded));
                }
            }
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        public bool IsVacant => handle == null;

        public bool InfoSubscriptionRequired
        {
            get => infoSubscriptionRequired;
            set => infoSubscriptionRequired = value;
        }

        /// <summary>
        /// Swapping handles detaches every event from the old handle before attaching to the new
        /// one. The new handle's state is then pulled right away, so the view never shows stale
        /// data.
        /// </summary>
        public Handle Handle
        {
            get => handle;
            set
            {
                if (handle != value)
                {
                    if (handle != null) //If it was set before then remove all of the event handlers 
                    {
                        if(infoObject != null)
                        {
                            lock (handleChangedLock)
                            {
                                RemoveInfoEventHandlers();
                            }
                        }
                        // Deregisters only under the same flag that governed registration.
                        if (InfoSubscriptionRequired)
                        {
                            handle.DeRegisterInfoClient(this);
                        }
                        handle.ContentChanged -= handle_ContentChanged;
                        handle.SelectedChanged -= handle_SelectionStateChanged;
                        handle.KeyProfileChanged -= handle_KeyProfileChanged;
                        handle.HandleMoved -= handle_HandleMoved;
                    }
                    handle = value;
                    if (handle != null) //If it has been set to a value then add all of the event handlers 
                    {
                        // Index is set before OnInfoUpdated runs, because FillLocation formats it.
                        Index = handle.Index;
                        infoObject = handle.Info;
                        if (infoObject != null)
                        {
                            lock (handleChangedLock)
                            {
                                AddInfoEventHandlers();
                            }
                            if (InfoSubscriptionRequired)
                            {
                                handle.RegisterInfoClient(this);
                            }
                        }
                        // Pulls current info once before subscribing to the handle's own events.
                        OnInfoUpdated();
                        handle.ContentChanged += handle_ContentChanged;
                        handle.SelectedChanged += handle_SelectionStateChanged;
                        handle.KeyProfileChanged += handle_KeyProfileChanged;
                        handle.HandleMoved += handle_HandleMoved;

                        //Force the child's view to match the state of the programmer
                        OnSelectionStateChanged();
                        // A key profile controller attached before the handle could not resolve a
                        // profile, so the profile is resolved here.
                        if(KeyProfileController != null)
                        {
                            UpdateKeyProfileActions(KeyProfileController.GetProfileForHandle(handle));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replacing or clearing the shadowed view model disposes the previous one, so this object
        /// owns it. Do not assign an instance that is still used elsewhere.
        /// </summary>
        public HandleViewModel ShadowedHandle
        {
            get { return shadowedHandle; }
            set
            {
                if (shadowedHandle != value)
                {
                    if (shadowedHandle != null)
                    {
                        shadowedHandle.Dispose();
                    }
                    shadowedHandle = value;
                    OnPropertyChanged(nameof(ShadowedHandle));
                }
            }
        }


        public bool ActiveOnOtherPage
        {
            get => activeOnOtherPage;
            protected set
            {
                if (activeOnOtherPage != value)
                {
                    activeOnOtherPage = value;
                    OnPropertyChanged(nameof(ActiveOnOtherPage));
                }
            }
        }

        /// <summary>
        /// An empty sequence clears the list and, through ActiveElsewherePages, resets
        /// ActiveOnOtherPage.
        /// </summary>
        public void ClearActiveOnOtherPages()
        {
            SetActiveOnOtherPages(Enumerable.Repeat(0, 0));
        }

        /// <summary>
        /// Duplicates are removed and the list is sorted. For example, {3, 1, 3} becomes [1, 3]
        /// before the text is built.
        /// </summary>
        public void SetActiveOnOtherPages(IEnumerable<int> pageNumbers)
        {
            activeOnOtherPagesList = pageNumbers.Distinct().ToList();
            activeOnOtherPagesList.Sort();

            ActiveElsewherePages = BuildActiveElsewherePages();
        }



        /// <summary>
        /// Pages are shown one-based. [4] gives "Page 5". [1, 3] joins to "2, 4" (4 characters) and
        /// gives "Pages 2, 4". [0, 1, 2] joins to "1, 2, 3" (7 characters) and gives "Pages 1, 2,
        /// 3". [0, 1, 2, 3] joins to "1, 2, 3, 4" (10 characters), which is longer than 7, so it is
        /// returned without the prefix.
        /// </summary>
        protected virtual string BuildActiveElsewherePages()
        {
            switch (activeOnOtherPagesList.Count)
            {
                case 0:
                    return string.Empty;
                case 1:
                    return string.Format("Page {0}", activeOnOtherPagesList.FirstOrDefault() + 1);
                default:
                    {
                        var pageList = string.Join(", ",  activeOnOtherPagesList.Select(i => (i+1).ToString()).ToArray());
                        if (pageList.Length > 7)
                        {
                            return pageList;
                        }
                        return string.Format("Pages {0}", pageList);
                    }
            }
        }

        /// <summary>
        /// ActiveOnOtherPage is derived here, so it is true exactly when the page text is
        /// non-empty.
        /// </summary>
        public string ActiveElsewherePages
        {
            get => activeElsewherePages;
            protected set
            {
                if (value != activeElsewherePages)
                {
                    activeElsewherePages = value;
                    ActiveOnOtherPage = !string.IsNullOrEmpty(activeElsewherePages);
                    OnPropertyChanged(nameof(ActiveElsewherePages));
                }
            }
        }

        /// <summary>
        /// Called under handleChangedLock, and only while infoObject is non-null. Overrides that
        /// add handlers must remove them in RemoveInfoEventHandlers.
        /// </summary>
        protected virtual void AddInfoEventHandlers()
        {
            infoObject.Updated += Info_Updated;
        }

        protected virtual void RemoveInfoEventHandlers()
        {
            infoObject.Updated -= Info_Updated;
        }

        public Handle DisplayHandle => handle;

        /// <summary>
        /// Clearing each property runs its setter's unsubscribe logic, and clearing Handle also
        /// deregisters the info client. The finally block ensures base cleanup runs even if
        /// detaching throws.
        /// </summary>
        protected override void OnDispose()
        {
            try
            {
                KeyProfileController = null;
                ShadowedHandle = null;
                Handle = null;
                iconSource = null;
                IconInfo = null;
            }
            finally
            {
                base.OnDispose();
            }
        }

        /// <summary>
        /// Must be set before IconId changes; without it, any id resolves to no icon.
        /// </summary>
        public IconController IconController { get; set; }

        /// <summary>
        /// Only positive ids are looked up. Zero or a negative id clears the icon, and a result
        /// that is not a WpfIconStateInfo becomes null through the as cast. Re-setting the same id
        /// does not fetch again.
        /// </summary>
        public int IconId
        {
            get => iconId;
            set
            {
                if (iconId != value)
                {
                    iconId = value;
                    if(iconId > 0 && IconController != null)
                    {
                        IconInfo = IconController.GetIconInfo(iconId) as WpfIconStateInfo;
                    }
                    else
                    {
                        IconInfo = null;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the Updated subscription to the new icon info. The image is refreshed at once on
        /// the dispatcher thread, or posted there from any other thread.
        /// </summary>
        protected WpfIconStateInfo IconInfo
        {
            get => iconInfo;
            set
            {
                if (iconInfo != value)
                {
                    if(iconInfo != null)
                    {
                        iconInfo.Updated -= IconInfo_Updated;
                    }
                    iconInfo = value;
                    if (iconInfo != null)
                    {
                        iconInfo.Updated += IconInfo_Updated;
                        if (dispatcher.CheckAccess())
                        {
                            OnIconUpdated();
                        }
                        else
                        {
                            dispatcher.BeginInvoke(new VoidHandler(OnIconUpdated));
                        }
                    }
                    else
                    {
                        IconSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Legend is notified too, because its getter hides the text whenever an image is present.
        /// </summary>
        public ImageSource IconSource
        {
            get => iconSource;
            set
            {
                if (iconSource != value)
                {
                    iconSource = value;
                    OnPropertyChanged(nameof(IconSource));
                    OnPropertyChanged(nameof(Legend));
                }
            }
        }

        /// <summary>
        /// With no info object the id is 0, which clears IconInfo and then IconSource.
        /// </summary>
        protected virtual void FillIcon()
        {
            IconId = Info == null ? 0 : Info.Icon;
        }

        public AcwUserNumber UserNumber
        {
            get => userNumber;
            set
            {
                if (userNumber != value)
                {
                    userNumber = value;
                    OnPropertyChanged(nameof(UserNumber));
                }
            }
        }

        /// <summary>
        /// With no handle, UserNumber keeps its previous value.
        /// </summary>
        protected virtual void FillUserNumber()
        {
            if (Handle != null)
            {
                UserNumber = Handle.UserNumber;
            }
        }

        public int TitanId
        {
            get => titanId;
            set
            {
                if (titanId != value)
                {
                    titanId = value;
                    OnPropertyChanged(nameof(TitanId));
                }
            }
        }

        public string HandleName
        {
            get => handleName;
            set
            {
                if (handleName != value)
                {
                    handleName = value;
                    OnPropertyChanged(nameof(HandleName));
                }
            }
        }

        public string Location
        {
            get => location;
            set
            {
                if (location != value)
                {
                    location = value;
                    OnPropertyChanged(nameof(Location));
                }
            }
        }

        public string SecondaryNumberText
        {
            get => secondaryNumberText;
            set
            {
                if (secondaryNumberText != value)
                {
                    secondaryNumberText = value;
                    OnPropertyChanged(nameof(SecondaryNumberText));
                }
            }
        }


        /// <summary>
        /// Moves the AnyProfileChanged subscription and resolves the handle's profile when a
        /// controller is attached. Clearing the controller leaves the mode names and fader map as
        /// they were.
        /// </summary>
        public ProfileController KeyProfileController
        {
            get => keyProfileController;
            set
            {
                if (keyProfileController != value)
                {
                    if (keyProfileController != null)
                    {
                        keyProfileController.AnyProfileChanged -= keyProfileController_AnyProfileChanged;
                    }
                    keyProfileController = value;
                    if (keyProfileController != null)
                    {
                        keyProfileController.AnyProfileChanged += keyProfileController_AnyProfileChanged;
                        UpdateKeyProfileActions(keyProfileController.GetProfileForHandle(handle));
                    }
                }
            }
        }

        /// <summary>
        /// Any profile change re-resolves this handle's profile, since the changed profile may be
        /// the one in use.
        /// </summary>
        private void keyProfileController_AnyProfileChanged(object sender, EventArgs e)
        {
            UpdateKeyProfileActions(KeyProfileController.GetProfileForHandle(handle));
        }

        public string FlashModeName
        {
            get => flashModeName;
            set
            {
                if (flashModeName != value)
                {
                    flashModeName = value;
                    OnPropertyChanged(nameof(FlashModeName));
                }
            }
        }

        public string SwopModeName
        {
            get => swopModeName;
            set
            {
                if (swopModeName != value)
                {
                    swopModeName = value;
                    OnPropertyChanged(nameof(SwopModeName));
                }
            }
        }

        /// <summary>
        /// Moves the OnChanged subscription. Any change, including to null, notifies and rebuilds
        /// the faders.
        /// </summary>
        public IHandleFaderModeMap FaderModeMap
        {
            get => faderModeMap;
            set
            {
                if (faderModeMap != value)
                {
                    if (faderModeMap != null)
                    {
                        faderModeMap.OnChanged -= OnFaderModeMapChanged;
                    }
                    faderModeMap = value;
                    if (faderModeMap != null)
                    {
                        faderModeMap.OnChanged += OnFaderModeMapChanged;
                    }
                    OnFaderModeMapChanged();
                }
            }
        }
        /// <summary>
        /// The optional parameters let one method serve both as the event handler and as a direct
        /// call.
        /// </summary>
        private void OnFaderModeMapChanged(object sender = null, EventArgs e = null)
        {
            OnPropertyChanged(nameof(FaderModeMap));
            RebuildFaders();
        }

        /// <summary>
        /// Builds one mimic per cell of the handle's dimensions. For example, an area of 10 gives
        /// 10 faders, each taking its mode from the map at the same index after adjustment for the
        /// controller's settings. With no handle or no map, the list is emptied.
        /// </summary>
        protected void RebuildFaders()
        {
            if(handle == null || FaderModeMap == null)
            {
                SetFaderMimics(new Fader[0]);
            }
            else
            {
                var newMimics = new Fader[handle.Dimensions.Area];
                for (var i = 0; i < handle.Dimensions.Area; ++i)
                {
                    var mode = ProfileController.AdjustFaderModeGivenSettings(handle.Controller?.SettingsController, FaderModeMap[i]);
                    newMimics[i] = new Fader(GetFaderLevel(mode), mode);
                }
                SetFaderMimics(newMimics);
            }
        }

        /// <summary>
        /// Refreshes levels in place while keeping each fader's mode. Mode changes need
        /// RebuildFaders.
        /// </summary>
        protected void UpdateFaders()
        {
            foreach (var f in FaderMimics)
            {
                f.Level = GetFaderLevel(f.Mode);
            }
        }

        /// <summary>
        /// One shared all-zero multiplexer, used by the base GetFaderLevel.
        /// </summary>
        private static readonly StreamValueMultiplexer<float> ZeroLevels = new StreamValueMultiplexer<float>(0f);

        /// <summary>
        /// The base class reports every stream at zero. Overrides supply real levels for each mode.
        /// </summary>
        protected virtual StreamValueMultiplexer<float> GetFaderLevel(HandleFaderMode mode)
        {
            return ZeroLevels;
        }

        public IEnumerable<Fader> FaderMimics => faderMimics;
        /// <summary>
        /// The comparison is by reference. Each empty array from RebuildFaders is a new instance,
        /// so clearing always raises a notification.
        /// </summary>
        protected void SetFaderMimics(Fader[] mimics)
        {
            if (faderMimics != mimics)
            {
                faderMimics = mimics;
                OnPropertyChanged(nameof(FaderMimics));
            }
        }

        private void handle_KeyProfileChanged(object sender, EventArgs e)
        {
            if (KeyProfileController != null)
            {
                UpdateKeyProfileActions(KeyProfileController.GetProfileForHandle(Handle));
            }
        }


        /// <summary>
        /// The key used to look up key actions and fader modes in a profile. It defaults to the
        /// handle's name and is null when there is no handle.
        /// </summary>
        protected virtual string KeyProfileHandleType => Handle?.HandleName;
        /// <summary>
        /// A missing profile or handle clears both mode names and the fader map, and the cleared
        /// map empties the fader mimics.
        /// </summary>
        public void UpdateKeyProfileActions(KeyProfile currentProfile)
        {

            if (currentProfile == null || Handle == null)
            {
                FlashModeName = string.Empty;
                SwopModeName = string.Empty;
                FaderModeMap = null;
            }
            else
            {


                var keyProfileHandleType = KeyProfileHandleType;

                SwopModeName = currentProfile.GetKeyAction(keyProfileHandleType, KeyType.Swop).GetDescription();
                FlashModeName = currentProfile.GetKeyAction(keyProfileHandleType, KeyType.Flash).GetDescription();
                // Set last, because assigning the map triggers a rebuild of the fader mimics.
                FaderModeMap = currentProfile.GetFaderModeMap(keyProfileHandleType);

            }
        }

        /// <summary>
        /// Defaults to "ProgrammerSelection" from the constructor. It is the key for reading
        /// selection and preview selection from the handle.
        /// </summary>
        public string SelectionId { get; set; }
        public string ReuseId { get; set; }
    }
}
