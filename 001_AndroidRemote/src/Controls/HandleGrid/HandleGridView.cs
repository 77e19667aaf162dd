/*
 * Shows the handles of one handle group in a grid, with a sliding drawer that lists the group's
 * pages, and turns taps on handles into menu input events. The host supplies the HandleController,
 * MenuManager, group name and selection id as properties through PropertiesChanged. The controller
 * resolves the group name into a HandleGroup, which the handle adapter and the page adapter share.
 * Released handles, resets, claims and page changes all lead to PostRefreshList, which refreshes
 * the handle adapter on the main thread. Taps and long taps are sent to the MenuManager under
 * SelectionId, together with the handle's group and index.
 */
namespace AndroidRemote.Controls.HandleGrid {
	using System;
	using System.Linq;
	using Weltezo.Screens.Droid.Layout;
	using Android.Content;
	using Android.Util;
	using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles;
	using Android.Widget;
	using Android.OS;
	using Android.Views;
	using Weltezo.General.ExceptionHandling;
	using System.Diagnostics;
	using Weltezo.AndroidLib;
	using Weltezo.Menus.Providers;
	using Weltezo.Menus;

	public class HandleGridView : ScreenControl {
		#region Fields
		public const string ControlId = "HandleGrid";
		/// <summary>
		/// Adapter for the handle grid, created in Initialize. The group and icon controller
		/// setters write to it, so those setters must not run before Initialize.
		/// </summary>
		protected HandleListAdapter Adapter;
		protected ActionProvider actionProvider = new ActionProvider();

        HandleController handleController;
        MenuManager menuManager;
        HandleGroup currentHandleGroup;

        GridView PagesList;
		HandleGroupPagesAdapter PageAdapter;
        MultiDirectionSlidingDrawer Drawer;

        #endregion

        #region Properties

        protected GridView Grid
        {
            get;
            set;
        }

        /// <summary>
        /// Assigning a new provider disposes the old one. Dispose assigns null, so the last
        /// provider gets disposed too.
        /// </summary>
        protected ActionProvider Provider {
			get {
				return actionProvider;
			}
			set {
				if (actionProvider != null)
					actionProvider.Dispose();
				actionProvider = value;
			}
		}

        /// <summary>
        /// The release and reset subscriptions move from the old controller to the new one, so only
        /// the current controller can trigger refreshes. Assigning the same instance changes
        /// nothing.
        /// </summary>
        public HandleController HandleController
        {
            get
            {
                return handleController;
            }
            set
            {
                if (handleController != value)
                {
                    if (handleController != null)
                    {
                        handleController.HandleReleased -= HandleController_HandleReleased;
                        handleController.HandlesReset -= handleController_HandlesReset;
                    }
                    handleController = value;
                    if (handleController != null)
                    {
                        handleController.HandleReleased += HandleController_HandleReleased;
                        handleController.HandlesReset += handleController_HandlesReset;
                    }
                }
            }
        }

        public MenuManager MenuManager {
			get {
				return menuManager;
			}
			set {
				if (value != menuManager) {
					menuManager = value;
				}
			}
		}

        /// <summary>
        /// Switching groups moves the claim and page subscriptions to the new group. The new group,
        /// possibly null, is then handed to both adapters so the grid and the drawer show the same
        /// group.
        /// </summary>
        public HandleGroup CurrentHandleGroup
        {
            get
            {
                return currentHandleGroup;
            }
            set
            {
                if (currentHandleGroup != value)
                {
                    if (currentHandleGroup != null)
                    {
                        currentHandleGroup.HandleClaimed -= CurrentHandleGroup_HandleClaimed;
                        currentHandleGroup.PageChanged -= CurrentHandleGroup_PageChanged;
                    }
                    currentHandleGroup = value;
                    if (currentHandleGroup != null)
                    {
                        currentHandleGroup.HandleClaimed += CurrentHandleGroup_HandleClaimed;
                        currentHandleGroup.PageChanged += CurrentHandleGroup_PageChanged;
                    }
                    Adapter.HandleGroup = CurrentHandleGroup;
                    PageAdapter.HandleGroup = CurrentHandleGroup;
                }
            }
        }

        /// <summary>
        /// The name of the handle group to show
        /// </summary>
        public string HandleGroupName
        {
            get
            {
                if (CurrentHandleGroup != null)
                    return CurrentHandleGroup.Name;
                return string.Empty;
            }
            // The group is looked up only when a controller is set and the name differs from the
            // current one. With no group the getter returns an empty string, so setting "" then
            // does nothing, and a name set before any controller is dropped.
            set
            {
                if (HandleController != null
                    && HandleGroupName != value)
                {
                    CurrentHandleGroup = HandleController.Group(value);
                }
            }
        }

        /// <summary>
        /// The Id to use for handle selection noitification
        /// </summary>
        public string SelectionId
        {
            get;
            private set;
        }

        #endregion

        #region Constructor
        public HandleGridView(Context context, IAttributeSet attrs) : base(context, attrs) {
			this.Initialize();
		}

        public HandleGridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
			this.Initialize();
		}

        /// <summary>
        /// Inflates the layout into this view, then finds the handle grid and the pages grid inside
        /// it and attaches an adapter and click handlers to each.
        /// </summary>
        private void Initialize() {
			RegisterInterfaces();
			Inflate(this.Context, Resource.Layout.HandleGridControl, this);
            Grid = FindViewById<GridView>(Resource.Id.content);
			Adapter = new HandleListAdapter(this.Context);
            Grid.Adapter = Adapter;
            Grid.ItemClick += Content_ItemClick;
			Grid.ItemLongClick += Content_ItemLongClick;

            Drawer = FindViewById<MultiDirectionSlidingDrawer>(Resource.Id.slidingDrawer);
            PagesList = FindViewById<GridView>(Resource.Id.pages);
            PageAdapter = new HandleGroupPagesAdapter(this.Context);
            PagesList.Adapter = PageAdapter;
            PagesList.ItemClick += PagesList_ItemClick;
		}

        /// <summary>
        /// A tap on a page in the drawer makes that position the group's page, which raises
        /// PageChanged and refreshes both lists, then closes the drawer.
        /// </summary>
        void PagesList_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
 	        try {
                if (CurrentHandleGroup != null)
                {
                    CurrentHandleGroup.Page = e.Position;
                    Drawer.AnimateClose();
                }
			} catch (Exception ex) {
				ExceptionManager.LogException(ex, TraceEventType.Critical);
			}
        }


		#endregion

		#region Interfaces


		public void RegisterInterfaces() {
		}
		#endregion
		#region Overrides
		/// <summary>
		/// Clearing these properties disposes the provider and detaches this view's handlers from
		/// the controller and the group.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			this.Provider = null;
            HandleController = null;
            CurrentHandleGroup = null;
			base.Dispose (disposing);
		}

		protected Weltezo.Titan.Controllers.IconController IconController {
			get {
				return iconController;
			}
			set {
				if (iconController != value) {
					iconController = value;
					Adapter.IconController = value;
				}
			}
		}
		#endregion

		#region Base class overrides
		/// <summary>
		/// HandleController is applied before HandleGroupName because the name setter resolves the
		/// group through the controller. In the reverse order the group would stay unset on a first
		/// pass that supplies both.
		/// </summary>
		protected override void PropertiesChanged() {
			if (Properties.ContainsKey("IconController")) {
				IconController = Properties["IconController"].Value as Weltezo.Titan.Controllers.IconController;
			}
            if (Properties.TryGetValue("HandleController", out ActionParameter prop))
            {
                if (prop != null)
                {
                    HandleController = prop.Value as HandleController;
                }
            }
            if (Properties.TryGetValue("MenuManager", out prop))
            {
                if (prop != null)
                {
                    MenuManager = prop.Value as MenuManager;
                }
            }

            string val = null;
            if (TryGetPropertyString("HandleGroupName", out val))
            {
                HandleGroupName = val;
            }
            if (TryGetPropertyString("SelectionId", out val))
            {
                SelectionId = val;
            }
		}
		#endregion

		/// <summary>
		/// A tap sends a button-down followed by a button-up for the handle's group and index under
		/// SelectionId. Nothing is sent unless there is a MenuManager, a non-empty SelectionId and
		/// a bound handle.
		/// </summary>
		void Content_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
 	        try {
                Handle handle = (e.View as HandleBaseView).BoundHandle;
                if (MenuManager != null
                    && !string.IsNullOrEmpty(SelectionId)
                    && handle != null)
                {
                    string group = handle.Group;
                    var index = Enumerable.Repeat(handle.Index, 1).ToList();
                    // A fixture handle that is not yet selected for SelectionId is shown as
                    // selected at once, before the injected input is processed.
                    if (handle is Weltezo.Titan.Controllers.Handles.Custom.FixtureHandle
                        && !handle.GetSelected(SelectionId))
                    {
                        ((HandleBaseView)e.View).IsSelected = true;
                    }
                    MenuManager.BeginInjectInput(MenuEventTypes.OnButtonDown, SelectionId, group, index[0]);
                    MenuManager.BeginInjectInput(MenuEventTypes.OnButtonUp, SelectionId, group, index[0]);
                }
			} catch (Exception ex) {
				ExceptionManager.LogException(ex, TraceEventType.Critical);
			}
		}

		/// <summary>
		/// A long tap sends a single range-select input for the handle, under the same conditions
		/// as a plain tap.
		/// </summary>
		void Content_ItemLongClick (object sender, AdapterView.ItemLongClickEventArgs e)
		{
 	        try {
                Handle handle = (e.View as HandleBaseView).BoundHandle;
                if (MenuManager != null
                    && !string.IsNullOrEmpty(SelectionId)
                    && handle != null)
                {
                    MenuManager.BeginInjectInput(MenuEventTypes.OnRangeSelect, SelectionId, handle.Group, handle.Index);
                }
			} catch (Exception ex) {
				ExceptionManager.LogException(ex, TraceEventType.Critical);
			}
		}

        void CurrentHandleGroup_HandleClaimed(object sender, HandleEventArgs e)
        {
            PostRefreshList();
        }

        /// <summary>
        /// The handle list refresh goes through PostRefreshList, and the page adapter is notified
        /// through Post so it also changes on the UI thread.
        /// </summary>
        void CurrentHandleGroup_PageChanged(object sender, EventArgs e)
        {
            PostRefreshList();
            Post(() =>
            {
                PageAdapter.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Handle controller has requested that any control bound to
        /// this handle release it.
        /// </summary>
        void HandleController_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            // Only releases of handles whose group name matches the shown group cause a refresh.
            if (e.Handle.GroupName == HandleGroupName)
            {
                PostRefreshList();
            }
        }

        void handleController_HandlesReset(object sender, EventArgs e)
        {
            PostRefreshList();
        }

		private IconController iconController;
		
		/// <summary>
		/// Refreshes directly when already on the main looper and otherwise posts to the view's
		/// queue, so the adapter is refreshed on the UI thread.
		/// </summary>
		public void PostRefreshList() {
			try {
                if (Looper.MyLooper() != Looper.MainLooper)
                {
                    Post(() =>
                        {
                            RefreshList();
                        });
				} else {
					RefreshList();
				}
			} catch (Exception ex) {
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

        private void RefreshList() {
			try {
				Adapter.RefreshList();
			} catch (Exception ex) {
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}
    }
}
