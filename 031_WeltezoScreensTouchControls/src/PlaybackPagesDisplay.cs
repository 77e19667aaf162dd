/*
 * Shows a roller of page, unfold or set-list entries for a touch screen, filled from the layout's
 * Properties. OnPropertiesChanged moves onto the UI thread and copies each known property into a
 * matching member, and many of those setters then call UpdateDisplayMode or FillPages.
 * UpdateDisplayMode chooses Unfold, SetList or Page mode, in that priority. FillPages asks the
 * current mode's index generator for a sequence, SectionsToDisplay long and centred on the current
 * item, and fills each PageViewModel in PageModels through FillModel. DisplayStyle sets
 * SectionsToDisplay, and roller buttons fire Touch.PageControl events named by their Tag.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("PlaybackPages")]
    public class PlaybackPagesDisplay : SkinableScreenControl
    {
        protected ActionProvider actionProvider = new ActionProvider();

        private bool unfolded;
        private HandleGroupUnfoldItem unfoldedItem;
        /// <summary>
        /// Format used by FillModelForUnfold, with {0} as the first and {1} as the last item number
        /// on a page. It stays empty until UnfoldedPageFormatString arrives in Properties.
        /// </summary>
        private string unfoldedPageFormatString = "";

        public static DependencyProperty NameDisplayProperty = DependencyProperty.Register("NameDisplay", typeof(string), typeof(PlaybackPagesDisplay));
        private int rollerPagesCount;
        public static readonly DependencyProperty CurrentRollerPageProperty = DependencyProperty.Register("CurrentRollerPage", typeof(int), typeof(PlaybackPagesDisplay), new UIPropertyMetadata(0, null));
        public static readonly DependencyProperty RollerPagesProperty = DependencyProperty.Register("RollerPages", typeof(List<int>), typeof(PlaybackPagesDisplay), new UIPropertyMetadata(null, null));

        private Dictionary<int, HandleGroupPageInfo> pages = new Dictionary<int, HandleGroupPageInfo>();

        private int pageCount;

        static PlaybackPagesDisplay()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaybackPagesDisplay),
                new FrameworkPropertyMetadata(typeof(PlaybackPagesDisplay)));
        }

        public PlaybackPagesDisplay()
        {
            
            // PageModels must exist before any FillPages call, because FillPages syncs into it.
            this.PageModels = new ObservableCollection<PageViewModel>();
            RegisterInterfaces();

            // Catches Click events bubbling up from buttons inside this control, including buttons
            // from its template.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(RollerClick));
        }

        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                // The previous provider is disposed before the new one replaces it.
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        private void RegisterInterfaces()
        {
            // These are the names RollerClick fires for buttons tagged PageMenu, PageUp or
            // PageDown.
            Provider.TryRegisterEvent("Touch.PageControl.PageMenu");
            Provider.TryRegisterEvent("Touch.PageControl.PageUp");
            Provider.TryRegisterEvent("Touch.PageControl.PageDown");
        }

        public string UnfoldedPageFormatString
        {
            get { return unfoldedPageFormatString; }
            set { unfoldedPageFormatString = value; }
        }


        public string NameDisplay
        {
            get { return (string)GetValue(NameDisplayProperty); }
            set { SetValue(NameDisplayProperty, value); }
            
        }

        public int RollerPagesCount
        {
            get { return rollerPagesCount; }
            set
            {
                if (rollerPagesCount != value)
                {
                    rollerPagesCount = value;
                    // RollerPages gets a fresh list 0..n-1 only when the count changes. A count of
                    // 3 gives [0, 1, 2], and 0 or less gives an empty list.
                    RollerPages = new List<int>();
                    for(int i=0;i<rollerPagesCount; i++)
                    {
                        RollerPages.Add(i);
                    }
                }
            }
        }

        public int CurrentRollerPage
        {
            get { return (int)GetValue(CurrentRollerPageProperty); }
            set { SetValue(CurrentRollerPageProperty, value); }
        }

        public List<int> RollerPages
        {
            get { return (List<int>)GetValue(RollerPagesProperty); }
            set { SetValue(RollerPagesProperty, value); }
        }

        public bool Unfolded
        {
            get { return unfolded; }
            set
            {
                if (unfolded != value)
                {
                    unfolded = value;
                    // The unfolded item is taken only when Properties holds UnfoldedItem.
                    // Otherwise the flag changes but the display mode and name stay as they were.
                    if (Properties.ContainsKey("UnfoldedItem"))
                    {
                        unfoldedItem = Properties["UnfoldedItem"].Value as HandleGroupUnfoldItem;
                        UpdateDisplayMode();
                    }

                }
            }
        }

        #region INITIALIZATION //====================================================================================================

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            
            if (Properties.ContainsKey("Name"))
            {
                // At start-up, unfolded and setListMode are false, so UpdateDisplayMode takes the
                // Page branch and shows the Name property.
                UpdateDisplayMode();
            }

            if (Properties.ContainsKey("RollerPageCount"))
            {
                // These values are unboxed straight to int, so each must be stored as a boxed int
                // or the cast throws InvalidCastException.
                RollerPagesCount = (int)Properties["RollerPageCount"].Value;
            }

            if(Properties.ContainsKey("TotalHandleSpread"))
            {
                TotalHandleSpread = (int)Properties["TotalHandleSpread"].Value;
            }

            if (Properties.ContainsKey("HandleSpread"))
            {
                HandleSpread = (int)Properties["HandleSpread"].Value;
            }

            if (Properties.ContainsKey("HandleOffset"))
            {
                HandleOffset = (int)Properties["HandleOffset"].Value;
            }
        }

        public int PageCount
        {
            get { return pageCount; }
            set
            {
                // A new PageCount does not refill. GetDisplayIndexes picks it up on the next
                // FillPages.
                if (pageCount != value)
                {
                    pageCount = value;
                }
            }
        }

        public Dictionary<int, HandleGroupPageInfo> Pages
        {
            get { return pages; }
            set
            {
                // The comparison is by reference: a different dictionary refills even if its
                // contents match, while changes made inside the same dictionary do not.
                if (pages != value)
                {
                    pages = value;
                    FillPages();
                }
            }
        }

        #region CUSTOM TESTS 24/5/2018
        /// <summary>
        /// TotalHandleSpread is the item stride between unfolded pages, HandleSpread is the number
        /// of items on one page, and HandleOffset shifts both ends; see FillModelForUnfold.
        /// </summary>
        private int totalHandleSpread = 10;
        public int TotalHandleSpread
        {
            get { return totalHandleSpread; }
            set { totalHandleSpread = value; }
        }

        private int handleSpread = 10;
        public int HandleSpread
        {
            get { return handleSpread; }
            set { handleSpread = value; }
        }

        private int handleOffset = 0;
        public int HandleOffset
        {
            get { return handleOffset; }
            set { handleOffset = value; }
        }
        #endregion

        private bool collapsedMode;
        public bool CollapsedMode
        {
            get { return collapsedMode; }
            set
            {
                collapsedMode = value;
                // A true value first switches DisplayStyle to Simple, which sets SectionsToDisplay
                // to 1, and leaves SmallPageText alone. Only a true value that arrives while the
                // style is already Simple sets SmallPageText. With two true updates in a row, the
                // first makes the style Simple and the second turns on small text. A false value
                // clears SmallPageText but keeps the style.
                if (value == true)
                {
                    if (DisplayStyle != PageDisplayStyle.Simple)
                    {
                        DisplayStyle = PageDisplayStyle.Simple;
                    }
                    else
                    {
                        SmallPageText = true;
                        return;
                    }
                }

                else
                {
                    SmallPageText = false;
                }
            }
        }

        public static readonly DependencyProperty SmallPageTextProperty = DependencyProperty.Register("SmallPageText",
            typeof(bool), typeof(PlaybackPagesDisplay));

        public bool SmallPageText
        {
            get { return (bool)GetValue(SmallPageTextProperty); }
            set { SetValue(SmallPageTextProperty, value); }
        }

        #endregion //================================================================================================================
        #region PAGEROLLER //================================================================================================================

        private void RollerClick(object sender, RoutedEventArgs e)
        {
            // The Tag supplies the event suffix. A null Tag leaves only the prefix, because ?.
            // yields null and concatenating null adds nothing. Marking the event handled stops it
            // bubbling further.
            this.ContextExecutor.FireEvent("Touch.PageControl." + ((Button)e.OriginalSource).Tag?.ToString());
            e.Handled = true;
        }

        protected override void OnPropertiesChanged()
        {
            /*
             Stuff happens inside methods that expect the InvokeRequired flag to be false, so we need to check it is in
             the UI thread before actually calling them or we may trigger null ref errors
             */

            if (Dispatcher.CheckAccess())
            {
                PropertyChanged();
                return;
            }
            // BeginInvoke only queues the update, so when this is called off the UI thread the
            // properties are applied after the method returns.
            Dispatcher.BeginInvoke(new VoidHandler(PropertyChanged));
        }

        private void PropertyChanged()
        {
            base.OnPropertiesChanged();

            if (Properties != null)
            {
                ActionParameter param;

                // HandleController is read before GroupId because the HandleGroupId setter
                // resolves DisplayGroup only when Handles is already set and the id has changed.
                if (Properties.TryGetValue("HandleController", out param))
                {
                    Handles = param.Value as HandleController;
                }

                if (Properties.TryGetValue("GroupId", out param))
                {
                    HandleGroupId = (string)param.Value;
                }

                // Unfolded is applied before Pages and CurrentPage, so the refills those setters
                // trigger use the mode it settles.
                if (Properties.ContainsKey("Unfolded"))
                {
                    Unfolded = (bool)Properties["Unfolded"].Value;
                }

                if (Properties.ContainsKey("PageCount"))
                {
                    PageCount = (int)Properties["PageCount"].Value;
                }

                if (Properties.ContainsKey("Pages"))
                {
                    Pages = (Dictionary<int, HandleGroupPageInfo>)Properties["Pages"].Value;
                }

                if (Properties.ContainsKey("CurrentPage"))
                {
                    // CurrentPage goes into Page, whose setter refills, while Page-mode indexes
                    // come from DisplayGroup.Page.
                    Page = (int)Properties["CurrentPage"].Value;
                }

                if (Properties.ContainsKey("CurrentRollerPage"))
                {
                    CurrentRollerPage = (int)Properties["CurrentRollerPage"].Value;
                }

                if (Properties.ContainsKey("UnfoldedPageFormatString"))
                {
                    UnfoldedPageFormatString = (string)Properties["UnfoldedPageFormatString"].Value;
                }

                if (Properties.TryGetValue("PageDisplayStyle", out param))
                {
                    // Enum.Parse is case-sensitive here and throws ArgumentException for a name
                    // that is not a PageDisplayStyle member. A real change runs
                    // OnDisplayStyleChanged and can refill through SectionsToDisplay.
                    DisplayStyle = (PageDisplayStyle)Enum.Parse(typeof(PageDisplayStyle), (string)param.Value);
                }

                if (Properties.TryGetValue("SetListController", out param))
                {
                    SetListController = param.Value as SetListController;
                }

                if (Properties.TryGetValue("SetListMode", out param))
                {
                    // SetListMode comes after SetListController, because the refill it can trigger
                    // calls into the controller.
                    SetListMode = (bool)param.Value;
                }

                if (Properties.TryGetValue("ActiveSetList", out param))
                {
                    ActiveSetList = param.Value as SetListHandle;
                }

                if (Properties.TryGetValue("ActiveTrack", out param))
                {
                    ActiveTrack = param.Value as TrackHandle;
                }

                if (Properties.TryGetValue("CollapsedMode", out param))
                {
                    // CollapsedMode is applied last, so it can override a DisplayStyle read above.
                    CollapsedMode = (bool)param.Value;
                }
              

            }
        }

        private HandleController handleController;
        public HandleController Handles
        {
            get { return handleController; }
            set
            {
                // Changing the controller does not resolve DisplayGroup again; only a change of
                // HandleGroupId does.
                if(handleController != value)
                {
                    handleController = value;
                }
            }
        }
        

        private string handleGroupId;
        public string HandleGroupId
        {
            get { return handleGroupId; }
            set
            {
                if(handleGroupId != value)
                {
                    handleGroupId = value;
                    if(Handles != null)
                    {
                        // The group looked up goes to DisplayGroup, whose setter refills when the
                        // group differs.
                        DisplayGroup = Handles.Group(handleGroupId);
                    }
                }
            }
        }

        private PageDisplayMode displayMode;
        public PageDisplayMode DisplayMode
        {
            get { return displayMode; }
            set
            {
                if(displayMode != value)
                {
                    // Any change of mode rebuilds every model, because FillModel switches on
                    // DisplayMode.
                    displayMode = value;
                    FillPages();
                }
            }
        }

        private void UpdateDisplayMode()
        {
            // Unfold wins over set-list mode, which wins over plain pages. In Unfold mode the name
            // uses the source handle's Legend and falls back to its HandleName when Legend is null
            // or empty.
            if (unfolded)
            {
                DisplayMode = PageDisplayMode.Unfold;
                if (unfoldedItem.SourceHandle != null)
                {
                    if(!string.IsNullOrEmpty(unfoldedItem.SourceHandle.Legend))
                    {
                        NameDisplay = unfoldedItem.SourceHandle.Legend;
                    }
                    else
                    {
                        NameDisplay = unfoldedItem.SourceHandle.HandleName;
                    }
                    
                }
                else
                {
                    NameDisplay = string.Empty;
                }

            }
            else if (setListMode)
            {
                DisplayMode = PageDisplayMode.SetList;
                NameDisplay = "Set List";
            }
            else
            {
                DisplayMode = PageDisplayMode.Page;
                // Without a Name property, the previous NameDisplay stays.
                if (Properties.ContainsKey("Name"))
                {
                    NameDisplay = Properties["Name"].Value as string;
                }
            }
        }

        private HandleGroup handleGroup;
        public HandleGroup DisplayGroup
        {
            get { return handleGroup; }
            set
            {
                if (handleGroup != value)
                {
                    handleGroup = value;
                    FillPages();
                }
            }
        }

        private int page;
        public int Page
        {
            get { return page; }
            set
            {
                if(page != value)
                {
                    page = value;
                    FillPages();
                }
            }
        }

        public static readonly DependencyProperty PageModelsProperty =
            DependencyProperty.Register("PageModels", typeof(ObservableCollection<PageViewModel>), typeof(PlaybackPagesDisplay),
                new PropertyMetadata(null));

        public ObservableCollection<PageViewModel> PageModels
        {
            get { return (ObservableCollection<PageViewModel>)GetValue(PageModelsProperty); }
            set { SetValue(PageModelsProperty, value); }
        }


        public static readonly DependencyProperty DisplayStyleProperty =
            DependencyProperty.Register("DisplayStyle", typeof(PageDisplayStyle), typeof(PlaybackPagesDisplay),
                                        new FrameworkPropertyMetadata(PageDisplayStyle.Normal, OnDisplayStyleChanged));

        public PageDisplayStyle DisplayStyle
        {
            get { return (PageDisplayStyle)GetValue(DisplayStyleProperty); }
            set { SetValue(DisplayStyleProperty, value); }
        }

        private static void OnDisplayStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (PlaybackPagesDisplay)d;
            var oldValue = (PageDisplayStyle)e.OldValue;
            var newValue = target.DisplayStyle;
            target.OnDisplayStyleChanged(oldValue, newValue);
        }

        protected virtual void OnDisplayStyleChanged(PageDisplayStyle oldDisplayStyle, PageDisplayStyle newDisplayStyle)
        {
            // Sections shown per style: Simple 1, Compact 3, Large 7, and Normal or any other
            // value 5. The SectionsToDisplay setter refills only when the count changes.
            switch (newDisplayStyle)
            {
                case PageDisplayStyle.Simple:
                    SectionsToDisplay = 1;
                    break;
                case PageDisplayStyle.Compact:
                    SectionsToDisplay = 3;
                    break;
                case PageDisplayStyle.Large:
                    SectionsToDisplay = 7;
                    break;
                default:
                    SectionsToDisplay = 5;
                    break;
            }
        }

        private bool setListMode;

        public bool SetListMode
        {
            get { return setListMode; }
            set
            {
                if (setListMode != value)
                {
                    setListMode = value;
                    UpdateDisplayMode();
                }
            }
        }

        private SetListHandle activeSetList;
        /// <summary>
        /// The set list that is the current "parent" for the track selection
        /// </summary>
        public SetListHandle ActiveSetList
        {
            get { return activeSetList; }
            set
            {
                if(activeSetList != value)
                {
                    activeSetList = value;
                    UpdateDisplayMode();
                    FillPages();
                }
            }
        }

        private TrackHandle activeTrack;
        /// <summary>
        /// The current track. We want to try to centre the set list roller around this track
        /// </summary>
        public TrackHandle ActiveTrack
        {
            get { return activeTrack; }
            set
            {
                if(activeTrack != value)
                {
                    activeTrack = value;
                    FillPages();
                }
            }
        }

        private SetListController setListController;
        /// <summary>
        /// Set list controller, will be used to get track names
        /// </summary>
        public SetListController SetListController
        {
            get { return setListController; }
            set
            {
                if(setListController != value)
                {
                    setListController = value;
                }
            }
        }

        private int sectionsToDisplay = 5;
        public int SectionsToDisplay
        {
            get { return sectionsToDisplay; }
            set
            {
                if (sectionsToDisplay != value)
                {
                    sectionsToDisplay = value;
                    FillPages();
                }
            }
        }

        public void FillPages()
        {
            IEnumerable<int> indexes;

            // Each mode has its own index source. DisplayGroup.Page, not this control's Page,
            // centres the roller in Page mode.
            switch(DisplayMode)
            {
                case PageDisplayMode.Page:
                    indexes = GetDisplayIndexes(DisplayGroup.Page, PageCount, SectionsToDisplay);
                    break;

                case PageDisplayMode.Unfold:
                    indexes = GetUnfoldDisplayIndexes(unfoldedItem, SectionsToDisplay);
                    break;

                case PageDisplayMode.SetList:
                    indexes = GetSetListDisplayIndexes(ActiveSetList, ActiveTrack, SectionsToDisplay);
                    break;

                // A mode other than these three throws NotImplementedException.
                default: throw new NotImplementedException("No Index generator for the specified display mode");
            }

            // SyncModels receives the index sequence and a callback, and each model it hands back
            // is filled by FillModel for its index.
            PageModels.SyncModels(indexes, (index, model) => { FillModel(model, index); });
        }

        private void FillModel(PageViewModel model, int index)
        {
            switch(DisplayMode)
            {
                case PageDisplayMode.Page:
                    model.TrackHandle = null;
                    // Page mode clears TrackHandle and takes both texts from the group: the index
                    // label as the number and the legend as the name.
                    model.PageNumber = DisplayGroup.GetPageName(index, HandleGroup.PageNameFormat.IndexLabelOnly);
                    model.PageName = DisplayGroup.GetPageName(index, HandleGroup.PageNameFormat.LegendOnly);
                    break;

                case PageDisplayMode.Unfold:
                    FillModelForUnfold(model, index);
                    break;

                case PageDisplayMode.SetList:
                    FillModelForSetListTrack(model, index);
                    break;

                default: throw new NotImplementedException("No FillModel for the specified display mode");
            }
        }

        private void FillModelForUnfold(PageViewModel model, int index)
        {
            int page = index;
            // Page p starts at item (p-1)*TotalHandleSpread+1. Take a spread of 10, a HandleSpread
            // of 10, an offset of 0 and 25 items. Page 2 covers 11 to 20 and page 3 covers 21 to
            // 25. Page 4 would start at 31, past 26, so it is blank.
            int firstIndex = (page-1) * TotalHandleSpread + 1;
            int totalItems = unfoldedItem.UnfoldItems.Count;

            // The range test uses the index before HandleOffset is added. With a positive
            // TotalHandleSpread, page 0 or below starts under 1 and is blanked.
            if(firstIndex < 1 || firstIndex > totalItems+1)
            {
                model.PageNumber = String.Empty;
                model.PageName = String.Empty;
            }
            else
            {
                firstIndex += handleOffset;
                int lastIndex = Math.Min(totalItems, ((page - 1) * TotalHandleSpread) + HandleOffset + HandleSpread);

                model.PageNumber = page.ToString();
                // When the offset pushes the first index past the last item, the page keeps its
                // number but gets an empty name.
                if(lastIndex < firstIndex)
                {
                    model.PageName = String.Empty;
                }
                else
                {
                    model.PageName = String.Format(UnfoldedPageFormatString, firstIndex, lastIndex);
                }
            }
            model.TrackHandle = null;
        }


        private static IEnumerable<int> GetDisplayIndexes(int currentPage, int pageCount, int sectionsToDisplay)
        {
            // No pages means no indexes, and this check also keeps WrapAroundMod from dividing by
            // zero.
            if (pageCount < 1) yield break;

            // With an even count the extra slot falls before the current item in the sequence. For
            // example, 4 sections give current+1 down to current-2.
            int forwardOffset = (sectionsToDisplay-1) / 2;  // So actually, display n pages centered on the current

            // Integer division snaps the current page down to the start of its block of pageCount,
            // and indexes run from highest to lowest while wrapping inside that block. With 10
            // pages and 5 sections, current page 1 yields 3, 2, 1, 0, 9, and current page 12
            // yields 14, 13, 12, 11, 10.
            int rollerPageOffset = (currentPage / pageCount) * pageCount;

            int pageIndex = WrapAroundMod(currentPage + forwardOffset, pageCount) + rollerPageOffset;
            for (int pageCounter = 0; pageCounter < sectionsToDisplay; pageCounter++, pageIndex = WrapAroundMod((pageIndex-1), pageCount) + rollerPageOffset)
            {
                yield return pageIndex;
            }
        }

        private static IEnumerable<int> GetUnfoldDisplayIndexes(HandleGroupUnfoldItem unfoldedItem, int sectionsToDisplay)
        {
            // The unfold page index is used without its sign and without wrapping, so indexes run
            // down from current+offset and can reach 0 or below. With 5 sections and page 1 they
            // are 3, 2, 1, 0, -1.
            int currentUnfoldPage = Math.Abs(unfoldedItem.UnfoldPageIndex);
            int forwardOffset = (sectionsToDisplay-1) / 2;  // So actually, display n pages centered on the current

            for (int pageIndex = currentUnfoldPage + forwardOffset, pageCounter = 0; pageCounter < sectionsToDisplay; pageCounter++, pageIndex--)
            {
                yield return pageIndex;
            }
        }

        private static int WrapAroundMod(int x, int m)
        {
            // C# % keeps the sign of x, so adding m and taking % again maps negatives into 0..m-1.
            // For x = -1 and m = 10: (-1 + 10) % 10 = 9.
            return (x % m + m) % m;
        }

        /// <summary>
        /// The parameters have the same names as the properties and shadow them, so the body uses
        /// the values FillPages passes in. SetListController is still the property.
        /// </summary>
        private IEnumerable<int> GetSetListDisplayIndexes(SetListHandle ActiveSetList, TrackHandle ActiveTrack, int SectionsToDisplay)
        {
            if (ActiveSetList == null || ActiveSetList.Info == null)
            {
                yield break;
            }

            SetListStateInfo setListInfo = ActiveSetList.Info;

            if (setListInfo.SetListInfo == null)
            {
                yield break;
            }

            int forwardOffset = (SectionsToDisplay - 1) / 2;  // So actually, display n pages centered on the current
            // Key is the track's position in the full list and Value is its id. Parked tracks are
            // left out but still advance totalIndex.
            List<KeyValuePair<int, int>> activeTrackPages = new List<KeyValuePair<int,int>>();

            int totalIndex = 0;
            int currentTrackIndex = 0;

            foreach(int TrackTitanId in setListInfo.SetListInfo.TrackList)
            {
                if(!SetListController.IsTrackParked(TrackTitanId))
                {
                    if (ActiveTrack != null && TrackTitanId == ActiveTrack.TitanId)
                    {
                        // This is the active track's position among unparked tracks. It stays 0
                        // when there is no active track or it is parked or absent, so the roller
                        // then centres on the first unparked track.
                        currentTrackIndex = activeTrackPages.Count;
                    }
                    activeTrackPages.Add(new KeyValuePair<int, int>(totalIndex, TrackTitanId));
                }

                totalIndex++;
            }

            // Now we have a list of our active track pages, and the index of the current track in that list as currentTrackIndex
            for (int pageIndex = currentTrackIndex + forwardOffset, pageCounter = 0; pageCounter < SectionsToDisplay; pageCounter++, pageIndex--)
            {
                // Slots outside the unparked list yield -1, which FillModelForSetListTrack shows
                // blank. For tracks A, B, C, D with B parked, C active and 5 sections, the output
                // is -1, 3, 2, 0, -1.
                if(pageIndex >= 0 && pageIndex < activeTrackPages.Count)
                {
                    yield return activeTrackPages[pageIndex].Key;
                }
                else
                {
                    yield return -1;
                }
            }
        }

        private void FillModelForSetListTrack(PageViewModel model, int index)
        {
            if (ActiveSetList != null)
            {

                SetListStateInfo setListInfo = ActiveSetList.Info;

                // index is a position in the full track list, so the shown number is that position
                // plus one and counts parked tracks too. -1 and other out-of-range indexes blank
                // the entry.
                if (setListInfo != null && setListInfo.SetListInfo != null && index >= 0 && index < setListInfo.SetListInfo.TrackList.Count)
                {
                    model.TrackHandle = SetListController.GetTrackHandle(setListInfo.SetListInfo.TrackList[index]);
                    model.PageNumber = String.Format("{0}", index + 1);
                }
                else
                {
                    model.TrackHandle = null;
                    model.PageName = String.Empty;
                    model.PageNumber = String.Empty;
                }
            }
            else
            {
                model.TrackHandle = null;
                model.PageName = String.Empty;
                model.PageNumber = String.Empty;
            }
        }
    }
}
#endregion //================================================================================================================
