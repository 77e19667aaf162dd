/*
 * Shows one page of a handle group's playback handles through a HandleGroupViewModel and turns
 * presses and drags on its list items into injected menu button events. Layout properties applied
 * in UpdateProperties supply the controllers, the group and the display settings. The
 * PlaybackController, CurrentHandleGroup and HandleController setters each detach this control's
 * handlers from the old instance before attaching them to the new one, so only the current
 * instances drive updates. Their events may be raised off the UI thread, so each handler either
 * queues its work on the Dispatcher or checks access first. Dispose sets all three to null to
 * detach the handlers.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// The layout name "PlaybackHandlesDisplay" differs from the class name PlaybacksHandleDisplay,
    /// so a search for one will not find the other.
    /// </summary>
    [LayoutControl("PlaybackHandlesDisplay")]
    public class PlaybacksHandleDisplay : SkinableScreenControl
    {
        static PlaybacksHandleDisplay()
        {
            // This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaybacksHandleDisplay), new FrameworkPropertyMetadata(typeof(PlaybacksHandleDisplay)));
        }

        /// <summary>
        /// Creates the view model, then hooks the press and release handlers that drive the range
        /// gesture below.
        /// </summary>
        public PlaybacksHandleDisplay()
        {
            // Must come first because the HandleCount, CurrentHandleGroup, IconController and
            // HandleController setters write into HandleGroupModel without checking it for null.
            HandleGroupModel = new HandleGroupViewModel();
            // Preview events tunnel down from this control, so the press reaches these handlers
            // before the ListBoxItem under the pointer gets it.
            AddHandler( PreviewMouseLeftButtonDownEvent, new RoutedEventHandler(Playbacks_PreviewMouseLeftButtonDown));
            AddHandler( PreviewMouseLeftButtonUpEvent, new RoutedEventHandler(Playbacks_PreviewMouseLeftButtonUp));
        }

        public static Weltezo.Titan.Controllers.ProfileController profiles;

        private Weltezo.Titan.Controllers.PlaybackController playbackController;

        /// <summary>
        /// Assigning the instance already held does nothing, so handlers are never attached twice;
        /// assigning null, as Dispose does, only detaches them.
        /// </summary>
        protected Weltezo.Titan.Controllers.PlaybackController PlaybackController
        {
            get { return playbackController; }
            set
            {
                if (playbackController != value)
                {
                    if (playbackController != null)
                    {
                        playbackController.PlaybackActivated -= new EventHandler<PlaybackHandleEventArgs>(OnPlaybackActivated);
                        playbackController.PlaybackDeactivated -= new EventHandler<PlaybackHandleEventArgs>(OnPlaybackDeActivated);
                        playbackController.PlaybackDeleted -= new EventHandler<Titan.Controllers.Handles.EventArgs<int>>(OnPlaybackDeleted);
                    }

                    playbackController = value;

                    if (playbackController != null)
                    {
                        playbackController.PlaybackActivated += new EventHandler<PlaybackHandleEventArgs>(OnPlaybackActivated);
                        playbackController.PlaybackDeactivated += new EventHandler<PlaybackHandleEventArgs>(OnPlaybackDeActivated);
                        playbackController.PlaybackDeleted += new EventHandler<Titan.Controllers.Handles.EventArgs<int>>(OnPlaybackDeleted);
                    }
                }
            }
        }

        /// <summary>
        /// Created once on first use and then reused, so each playback event queues the same
        /// delegate instance rather than a new one.
        /// </summary>
        private VoidHandler updateOtherPagesDelegate;
        private VoidHandler UpdateOtherPagesDelegate
        {
            get { return updateOtherPagesDelegate ?? (updateOtherPagesDelegate = UpdateViewModelsRunningOnOtherPages); }
        }

        /// <summary>
        /// The activated, deactivated and deleted handlers all queue the same refresh of the
        /// other-page markers on the Dispatcher and do not use their event arguments.
        /// </summary>
        public void OnPlaybackActivated(object sender, PlaybackHandleEventArgs e)
        {
            Dispatcher.BeginInvoke(UpdateOtherPagesDelegate);
        }

        public void OnPlaybackDeActivated(object sender, PlaybackHandleEventArgs e)
        {
            Dispatcher.BeginInvoke(UpdateOtherPagesDelegate);
        }

        private void OnPlaybackDeleted(object sender, Titan.Controllers.Handles.EventArgs<int> e)
        {
            Dispatcher.BeginInvoke(UpdateOtherPagesDelegate);
        }

        /// <summary>
        /// For each handle view model, collects the page indexes of live playbacks in the current
        /// group that share its Index. With no match the marker is cleared; with exactly one match
        /// on the same page as the model's own handle it is also cleared, because that playback is
        /// the one already shown; otherwise the model gets the list. Example: model index 3 on page
        /// 0, live playbacks at index 3 on pages 0 and 2 give {0, 2} and SetActiveOnOtherPages; a
        /// single one on page 0 gives {0} and a clear.
        /// </summary>
        private void UpdateViewModelsRunningOnOtherPages()
        {
            if (PlaybackController != null)
            {
                // May return null, which skips the whole update.
                List<PlaybackHandle> activePlaybackHandles = PlaybackController.GetAllLivePlaybackHandles();

                if (activePlaybackHandles != null)
                {
                    // Deferred LINQ query: it is evaluated again each time it is enumerated inside
                    // the loop below.
                    IEnumerable<PlaybackHandle> handles = from p in activePlaybackHandles
                                                          where CurrentHandleGroup.Contains(p)
                                                          select p;

                    foreach (HandleViewModel handleModel in HandleGroupModel.ItemList)
                    {
                        // Also deferred, so Count() and First() each run the query again over the
                        // filtered handles.
                        IEnumerable<int> pageIndexes = from h in handles
                                                       where h.Index == handleModel.Index
                                                       select CurrentHandleGroup.GetHandlePageIndex(h);  

                        if (pageIndexes.Count() == 0)
                        {
                            handleModel.ClearActiveOnOtherPages();
                        }
                        else if (pageIndexes.Count() == 1 && CurrentHandleGroup.GetHandlePageIndex(handleModel.Handle) == pageIndexes.First())
                        {
                            // The one live playback is on the model's own page, so nothing runs
                            // elsewhere.
                            handleModel.ClearActiveOnOtherPages();
                        }
                        else
                        {
                            handleModel.SetActiveOnOtherPages(pageIndexes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every view-model update in this control goes to this object.
        /// </summary>
        public HandleGroupViewModel HandleGroupModel
        {
            get;
            set;
        }

        /// <summary>
        /// Reads the current group's name, or an empty string when there is no group. The setter
        /// looks the group up through HandleController and is ignored while HandleController is
        /// null, so HandleController must be set first; UpdateProperties applies it before
        /// GroupName. This name is also sent with every injected button event.
        /// </summary>
        public string HandleGroupName
        {
            get
            {
                if (CurrentHandleGroup != null)
                {
                    return CurrentHandleGroup.Name;
                }

                return string.Empty;
            }

            set
            {
                if (HandleGroupName != value && HandleController != null)
                {
                    CurrentHandleGroup = HandleController.Group(value);
                }
            }
        }

        private Weltezo.Titan.Controllers.Handles.HandleGroup currentHandleGroup;

        /// <summary>
        /// Moves the four group event handlers from the old group to the new one, hands the group
        /// to the view model and then refreshes. Setting null clears the view model's group, and
        /// the refresh then does nothing because CurrentHandleGroup is null.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.HandleGroup CurrentHandleGroup
        {
            get { return currentHandleGroup; }
            set
            {
                if (currentHandleGroup != value)
                {
                    if (currentHandleGroup != null)
                    {
                        currentHandleGroup.PageChanged -= new EventHandler(HandlePane_PageChanged);
                        currentHandleGroup.HeldOrLockedHandleChanged -= new EventHandler<Titan.Controllers.Handles.EventArgs<int>>(currentHandleGroup_HeldOverHandleChanged);
                        currentHandleGroup.PagesChanged -= new EventHandler(currentHandleGroup_PagesChanged);
                        currentHandleGroup.HandleClaimed -= new EventHandler<HandleEventArgs>(handleGroup_HandleClaimed);
                    }

                    currentHandleGroup = value;

                    if (currentHandleGroup != null)
                    {
                        currentHandleGroup.PageChanged += new EventHandler(HandlePane_PageChanged);
                        currentHandleGroup.HeldOrLockedHandleChanged += new EventHandler<Titan.Controllers.Handles.EventArgs<int>>(currentHandleGroup_HeldOverHandleChanged);
                        currentHandleGroup.PagesChanged += new EventHandler(currentHandleGroup_PagesChanged);
                        currentHandleGroup.HandleClaimed += new EventHandler<HandleEventArgs>(handleGroup_HandleClaimed);
                    }

                    // The view model gets the new group before SyncHandlePage refreshes it.
                    HandleGroupModel.CurrentHandleGroup = currentHandleGroup;
                    SyncHandlePage();
                }
            }
        }

        private void HandlePane_PageChanged(object sender, EventArgs e)
        {
            SyncHandlePage();
        }

        /// <summary>
        /// Callable from any thread: off the UI thread it queues itself on the Dispatcher at Normal
        /// priority and returns. On the UI thread it rebuilds every item and the page descriptions,
        /// recomputes the other-page markers and copies each item's touched state from
        /// HandleController.
        /// </summary>
        private void SyncHandlePage()
        {
            if (Dispatcher.CheckAccess())
            {
                if (CurrentHandleGroup != null)
                {
                    HandleGroupModel.UpdateAll();
                    HandleGroupModel.UpdatePageDescriptions();
                    UpdateViewModelsRunningOnOtherPages();

                    foreach (var item in HandleGroupModel.ItemList)
                    {
                        item.PreviewMarqueeTouched = HandleController.IsHandleTouched(item.Handle);
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidHandler(SyncHandlePage));
            }
        }

        /// <summary>
        /// Only the int index in e.Data is passed to the UI thread.
        /// </summary>
        private void currentHandleGroup_HeldOverHandleChanged(object sender, Titan.Controllers.Handles.EventArgs<int> e)
        {
            Dispatcher.BeginInvoke(new IntHandler(OnHeldOverHandleChanged), e.Data);
        }

        /// <summary>
        /// Indexes the view model rejects, such as those outside the displayed range, are ignored;
        /// otherwise only that item and the other-page markers are refreshed.
        /// </summary>
        private void OnHeldOverHandleChanged(int index)
        {
            if (HandleGroupModel.IsValidHandleIndex(index))
            {
                HandleGroupModel.UpdateHandleIndex(index);
                UpdateViewModelsRunningOnOtherPages();
            }
        }

        private void currentHandleGroup_PagesChanged(object sender, EventArgs e)
        {
            UpdatePageLegends();
        }

        /// <summary>
        /// Refreshes only the page descriptions and banks, not the handle items, using the same
        /// thread check as SyncHandlePage.
        /// </summary>
        private void UpdatePageLegends()
        {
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

        /// <summary>
        /// ignorePages is false, so the claimed handle is shown only if its page matches the
        /// current page.
        /// </summary>
        private void handleGroup_HandleClaimed(object sender, Titan.Controllers.Handles.HandleEventArgs e)
        {
            Dispatcher.BeginInvoke(UpdateHandleDelegate, new HandleReference(e.Handle), false);
        }

        private Action<HandleReference, bool> updateDelegate;

        /// <summary>
        /// Cached on first use in the same way as UpdateOtherPagesDelegate.
        /// </summary>
        private Action<HandleReference, bool> UpdateHandleDelegate
        {
            get
            {
                if (updateDelegate == null)
                {
                    updateDelegate = new Action<HandleReference, bool>(UpdateHandle);
                }

                return updateDelegate;
            }
        }

        /// <summary>
        /// When ignorePages is true, the current page is passed in place of the handle's page, so
        /// the page check compares the current page with itself. The item is found by subtracting
        /// HandleStartIndex from the handle index: with HandleStartIndex 10 and handle index 12 it
        /// is ItemList[2]. IsValidHandleIndex guards that subtraction.
        /// </summary>
        private void UpdateHandle(HandleReference handle, bool ignorePages)
        {
            if (handle != null && CurrentHandleGroup != null)
            {
                if (CurrentHandleGroup.IsMatchingPage(handle.Group, ignorePages ? CurrentHandleGroup.Page : handle.Page, CurrentHandleGroup.Page))
                {
                    if (HandleGroupModel.IsValidHandleIndex(handle.Index))
                    {
                        HandleGroupModel.UpdateHandleIndex(handle.Index);
                        HandleGroupModel.ItemList[handle.Index - HandleGroupModel.HandleStartIndex].PreviewMarqueeTouched = HandleController.IsHandleTouched(handle);

                        UpdateViewModelsRunningOnOtherPages();
                    }
                }
            }
        }

        /// <summary>
        /// Starts at 0, so assigning 0 before any other value leaves the view model untouched.
        /// </summary>
        private int handleCount;

        /// <summary>
        /// One value sets both VisibleItems and HandleMaxCount on the view model; a repeated value
        /// is ignored.
        /// </summary>
        public int HandleCount
        {
            get { return handleCount; }
            set
            {

                if (handleCount != value)
                {
                    handleCount = value;
                    HandleGroupModel.VisibleItems = value;
                    HandleGroupModel.HandleMaxCount = value;
                }
            }
        }

        /// <summary>
        /// Defaults to false and is set from the "MultipleRollers" layout key.
        /// </summary>
        public static readonly DependencyProperty IsPartOfMultipleRollersProperty =
                    DependencyProperty.Register("IsPartOfMultipleRollers", typeof(bool), typeof(PlaybacksHandleDisplay), new UIPropertyMetadata(false));

        public bool IsPartOfMultipleRollers
        {
            get { return (bool)GetValue(IsPartOfMultipleRollersProperty); }
            set { SetValue(IsPartOfMultipleRollersProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so it defaults to false; UpdateProperties reads it when
        /// choosing the fallback TimesOrientation.
        /// </summary>
        public static readonly DependencyProperty CompactStyleProperty =
                DependencyProperty.Register("CompactStyle", typeof(bool), typeof(PlaybacksHandleDisplay));

        public bool CompactStyle
        {
            get { return (bool)GetValue(CompactStyleProperty); }
            set { SetValue(CompactStyleProperty, value); }
        }

        /// <summary>
        /// The Vertical default only holds until UpdateProperties runs, because that method assigns
        /// this property on every call.
        /// </summary>
        public static readonly DependencyProperty TimesOrientationProperty =
                DependencyProperty.Register("TimesOrientation", typeof(Orientation), typeof(PlaybacksHandleDisplay), new UIPropertyMetadata(Orientation.Vertical));

        public Orientation TimesOrientation
        {
            get { return (Orientation)GetValue(TimesOrientationProperty); }
            set { SetValue(TimesOrientationProperty, value); }
        }

        /// <summary>
        /// Plain property defaulting to true, set from the "SwopAndFlashVisible" layout key.
        /// </summary>
        private bool swopAndFlashVisible = true;
        public bool SwopAndFlashVisible
        {
            get { return swopAndFlashVisible; }
            set
            {
                if (swopAndFlashVisible != value)
                {
                    swopAndFlashVisible = value;
                }
            }
        }

        /// <summary>
        /// Held as a string and defaults to "Blue"; the "SwopKeyColour" value is cast straight to
        /// string when set.
        /// </summary>
        private string swopKeyColour = "Blue";
        public string SwopKeyColour
        {
            get { return swopKeyColour; }
            set
            {
                if (swopKeyColour != value)
                {
                    swopKeyColour = value;
                }
            }
        }

        /// <summary>
        /// Defaults to false, set from the "SwopAndFlashHorizontal" layout key.
        /// </summary>
        private bool swopAndFlashHorizontal = false;
        public bool SwopAndFlashHorizontal
        {
            get { return swopAndFlashHorizontal; }
            set
            {
                if (swopAndFlashHorizontal != value)
                {
                    swopAndFlashHorizontal = value;
                }
            }
        }

        public static readonly DependencyProperty FlipDisplayProperty =
                DependencyProperty.Register("FlipDisplay", typeof(bool), typeof(PlaybacksHandleDisplay), new UIPropertyMetadata(false));

        public bool FlipDisplay
        {
            get { return (bool)GetValue(FlipDisplayProperty); }
            set { SetValue(FlipDisplayProperty, value); }
        }

        public static readonly DependencyProperty CollapsedModeProperty =
            DependencyProperty.Register("CollapsedMode", typeof(bool), typeof(PlaybacksHandleDisplay));

        public bool CollapsedMode
        {
            get { return (bool)GetValue(CollapsedModeProperty); }
            set { SetValue(CollapsedModeProperty, value); }
        }

        /// <summary>
        /// Sent as the selection identifier with every injected button event; starts empty.
        /// </summary>
        private string selectionId = string.Empty;

        /// <summary>
        /// Layout properties may change off the UI thread, and UpdateProperties touches dependency
        /// properties, so it runs directly only when the Dispatcher allows access and is queued
        /// otherwise.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (Dispatcher.CheckAccess())
            {
                UpdateProperties();
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(UpdateProperties));
            }
        }

        /// <summary>
        /// Each key is optional, and a missing key keeps the current value, except
        /// TimesOrientation, which is assigned on every call. Order matters: HandleController must
        /// precede GroupName, whose setter needs it, and CompactStyle must precede the
        /// TimesOrientation fallback. Keys read with "as" yield null on a wrong type, while those
        /// with direct casts throw.
        /// </summary>
        protected void UpdateProperties()
        {
            if (Properties != null)
            {
                if (Properties.ContainsKey("ProfileController"))
                {
                    HandleGroupModel.KeyProfileController = Properties["ProfileController"].Value as Weltezo.Titan.Controllers.ProfileController;
                }

                if (Properties.ContainsKey("IconController"))
                {
                    IconController = Properties["IconController"].Value as Titan.Controllers.IconController;
                }

                if (Properties.ContainsKey("HandleController"))
                {
                    HandleController = Properties["HandleController"].Value as Weltezo.Titan.Controllers.Handles.HandleController;
                }

                if (Properties.ContainsKey("MenuManager"))
                {
                    MenuManager = Properties["MenuManager"].Value as MenuManager;
                }

                if (Properties.ContainsKey("GroupName"))
                {
                    HandleGroupName = Properties["GroupName"].Value as string;
                }

                if (Properties.ContainsKey("SelectionId"))
                {
                    SelectionId = Properties["SelectionId"].Value as string;
                }

                if (Properties.ContainsKey("TimeCodeDisplayMode"))
                {
                    HandleGroupModel.TimeCodeDisplayMode = (bool)Properties["TimeCodeDisplayMode"].Value;
                }

                if (Properties.ContainsKey("HandleCount"))
                {
                    HandleCount = (int)Properties["HandleCount"].Value;
                }
                if (Properties.ContainsKey("HandleStartIndex"))
                {
                    HandleGroupModel.HandleStartIndex = (int)Properties["HandleStartIndex"].Value;
                }

                if (Properties.ContainsKey("MultipleRollers"))
                {
                    IsPartOfMultipleRollers = (bool)Properties["MultipleRollers"].Value;
                }

                if (Properties.ContainsKey("SwopAndFlashVisible"))
                {
                    SwopAndFlashVisible = (bool)Properties["SwopAndFlashVisible"].Value;
                }

                if (Properties.ContainsKey("SwopKeyColour"))
                {
                    SwopKeyColour = (string)Properties["SwopKeyColour"].Value;
                }

                if (Properties.ContainsKey("SwopAndFlashHorizontal"))
                {
                    SwopAndFlashHorizontal = (bool)Properties["SwopAndFlashHorizontal"].Value;
                }

                if (Properties.ContainsKey("FlipDisplay"))
                {
                    FlipDisplay = (bool)Properties["FlipDisplay"].Value;
                }

                if (Properties.ContainsKey("PlaybackController"))
                {
                    // Goes through the setter, which moves the playback event handlers to the new
                    // controller.
                    PlaybackController = (Weltezo.Titan.Controllers.PlaybackController)Properties["PlaybackController"].Value;
                }

                if (Properties.ContainsKey("ShowHalo"))
                {
                    HandleGroupModel.ShowHalo = (HandleHaloView)Properties["ShowHalo"].Value;
                }

                if (Properties.ContainsKey("CompactStyle"))
                {
                    CompactStyle = (bool)Properties["CompactStyle"].Value;
                }

                // Parses the value's string form, so either an Orientation value or its name
                // works. When the key is missing or does not parse, the orientation follows
                // CompactStyle: true gives Horizontal, false gives Vertical.
                if (Properties.ContainsKey("TimesOrientation") && Enum.TryParse(Properties["TimesOrientation"].Value.ToString(), out Orientation orientation))
                {
                    TimesOrientation = orientation;
                }
                else
                {
                    TimesOrientation = CompactStyle ? Orientation.Horizontal : Orientation.Vertical;
                }

                if (Properties.ContainsKey("CollapsedMode"))
                {
                    CollapsedMode = (bool)Properties["CollapsedMode"].Value;
                }
            }
        }

        /// <summary>
        /// Receives every injected button event from the press and release handlers.
        /// </summary>
        private MenuManager menuManager;
        public MenuManager MenuManager
        {
            get { return menuManager; }
            set { menuManager = value; }
        }

        public string SelectionId
        {
            get { return selectionId; }
            set { selectionId = value; }
        }

        private Weltezo.Titan.Controllers.Handles.HandleController handleController;

        /// <summary>
        /// Moves three event handlers from the old controller to the new one. The view model's
        /// Programmers are replaced only when a non-null controller is assigned, so setting null
        /// leaves the previous value in place.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.HandleController HandleController
        {
            get { return handleController; }
            set
            {
                if (handleController != value)
                {
                    if (handleController != null)
                    {
                        handleController.HandleReleased -= new EventHandler<HandleReleasedEventArgs>(handleController_HandleReleased);
                        handleController.HandlesReset -= new EventHandler(handleController_HandlesReset);
                        handleController.TouchPreviewHandlesChanged -= handleController_TouchPreviewHandlesChanged;
                    }

                    handleController = value;
                    
                    if (handleController != null)
                    {
                        handleController.HandleReleased += new EventHandler<HandleReleasedEventArgs>(handleController_HandleReleased);
                        handleController.HandlesReset += new EventHandler(handleController_HandlesReset);
                        handleController.TouchPreviewHandlesChanged += handleController_TouchPreviewHandlesChanged;

                        HandleGroupModel.Programmers = HandleController.Programmers;
                    }
                }
            }
        }

        /// <summary>
        /// ignorePages is true, so a touch-preview change updates the item whatever page the handle
        /// reports.
        /// </summary>
        private void handleController_TouchPreviewHandlesChanged(object sender, HandleEventArgs e)
        {
            Dispatcher.BeginInvoke(UpdateHandleDelegate, new HandleReference(e.Handle), true);
        }

        /// <summary>
        /// A reset triggers a full refresh; SyncHandlePage moves itself to the UI thread.
        /// </summary>
        private void handleController_HandlesReset(object sender, EventArgs e)
        {
            SyncHandlePage();
        }

        /// <summary>
        /// The page is checked here on the raising thread and checked again in UpdateHandle on the
        /// UI thread.
        /// </summary>
        private void handleController_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            if (CurrentHandleGroup != null && CurrentHandleGroup.IsMatchingPage(e.Handle.Group, e.Handle.Page, CurrentHandleGroup.Page))
            {
                Dispatcher.BeginInvoke(UpdateHandleDelegate, new HandleReference(e.Handle), false);
            }
        }

        private Weltezo.Titan.Controllers.IconController iconController;
        /// <summary>
        /// Passed through to the view model only when it changes.
        /// </summary>
        protected Titan.Controllers.IconController IconController
        {
            get { return iconController; }
            set
            {
                if (iconController != value)
                {
                    iconController = value;
                    HandleGroupModel.IconController = value;
                }
            }
        }

        /// <summary>
        /// -1 means no press is in progress; otherwise it holds the Index of the handle pressed,
        /// and every release path that sees a press resets it to -1.
        /// </summary>
        private int rangeStartIndex = -1;

        /// <summary>
        /// Finds the ListBoxItem that contains the element under the pointer, takes its
        /// HandleViewModel and, for a non-negative Index, records it as the range start and sends
        /// OnButtonDown. Presses elsewhere record nothing, so the matching release sends nothing.
        /// </summary>
        private void Playbacks_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            ListBoxItem content = VisualTreeHelperExtended.FindVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);

            if (content != null)
            {
                HandleViewModel model = content.Content as HandleViewModel;

                if (model != null)
                {
                    if (model.Index > -1)
                    {
                        rangeStartIndex = model.Index;
                        
                        MenuManager.BeginInjectInput(MenuEventTypes.OnButtonDown, SelectionId, HandleGroupName, model.Index);
                    }
                }
            }
        }

        /// <summary>
        /// A drag is turned into a range by holding two keys at once. Press sends OnButtonDown for the
        /// start handle. A release on a different handle sends OnButtonDown for the end handle,
        /// then OnButtonUp for the start, then OnButtonUp for the end. For example, press on 4 and release on 7
        /// gives down 4, down 7, up 4, up 7. A tap on one handle gives just down and up for that
        /// index.
        /// </summary>
        private void Playbacks_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Resolves the released-over item the same way as the press.
            ListBoxItem content = VisualTreeHelperExtended.FindVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);

            if (content != null)
            {
                HandleViewModel model = content.Content as HandleViewModel;

                // A release needs a recorded press; without one nothing is sent, even over a valid
                // handle.
                if (model != null && model.Index > -1 && rangeStartIndex >= 0)
                {
                    // inject sweep here
                    if (rangeStartIndex != model.Index)
                    {
                        // sweep range
                        MenuManager.BeginInjectInput(MenuEventTypes.OnButtonDown, SelectionId, HandleGroupName, model.Index);
                        MenuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, SelectionId, HandleGroupName, rangeStartIndex);
                    }

                    // Cleared before the final button-up so that the state is already idle after
                    // it is sent.
                    rangeStartIndex = -1;

                    // release last key
                    MenuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, SelectionId, HandleGroupName, model.Index);
                }
                else if (rangeStartIndex >= 0)
                {
                    // Released over a list item that has no valid handle, so only the start key is
                    // released.
                    MenuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, SelectionId, HandleGroupName, rangeStartIndex);
                    rangeStartIndex = -1;
                }
            }
            else if (rangeStartIndex >= 0)
            {
                // Released outside any list item; the start key is still released so that no key
                // stays held down.
                MenuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, SelectionId, HandleGroupName, rangeStartIndex);
                rangeStartIndex = -1;
            }
        }

        /// <summary>
        /// Each null goes through its setter and detaches this control's handlers. Clearing
        /// CurrentHandleGroup also clears the view model's group before base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            PlaybackController = null;

            HandleController = null;

            CurrentHandleGroup = null;
            base.Dispose();
        }
    }
}
