/*
 * Shows the menu items that link to layout windows, keeping only windows allowed on the bound
 * stack, then grouping and sorting them for a touch overlay. Setting BindableMenuStack starts the
 * flow: BoundMenuStackChanged finds or creates a shared live stack, SetupViewModel configures the
 * filtered, grouped view, and SetMenuStack attaches the live stack. When an item is selected, the
 * open-window event and then the close event are queued through the action provider. The
 * provider's events must be registered in RegisterInterfaces before they are fired.
 */
namespace Weltezo.Screens.Touch.Controls
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Input;

	using Weltezo.General.Utilities;
	using Weltezo.Menus;
	using Weltezo.Menus.Keyboard;
	using Weltezo.Menus.Providers;
	using Weltezo.Screens.Layout;
	using Weltezo.Screens.Layout.Stack;
	using Weltezo.Screens.Layout.Wpf;

	/// <summary>
	/// Overlay listing the workspace windows that can be opened
	/// </summary>
	[LayoutControl("OpenWorkspaceOverlay"), MenuProvider("OpenWorkspaceOverlay")]
	public class OpenWorkspaceOverlay : MenuView
	{
		#region "Actions"

        /// <summary>
        /// Event to raise when closing the overlay
        /// </summary>
		private const string CloseOverlayEvent = "OpenWorkspaceOverlay.Close";

        /// <summary>
        /// Event to raise when opening a window
        /// </summary>
		private const string OpenWindowEvent = "OpenWorkspaceOverlay.OpenWindow";
        #endregion

		/// <summary>
		/// Provider for actions specific to this screen
		/// </summary>
		protected ActionProvider actionProvider = new ActionProvider();


		#region "Constructor"

        /// <summary>
        /// Static constructor
        /// </summary>
		static OpenWorkspaceOverlay()
		{
            // Override the default style
			DefaultStyleKeyProperty.OverrideMetadata(typeof(OpenWorkspaceOverlay), new FrameworkPropertyMetadata(typeof(OpenWorkspaceOverlay)));
		}
        #endregion
        /// <summary>
        /// Register customer actions for this screen
        /// </summary>
		override protected void RegisterInterfaces()
		{
			// Registration is skipped when no executor is set, but the base registration below
			// still runs in both cases.
			if (ProviderBase.Executor != null)
			{
                // Register location of the events
				this.Provider.TryRegisterEvent(OpenWorkspaceOverlay.CloseOverlayEvent);
                this.Provider.TryRegisterEvent(OpenWorkspaceOverlay.OpenWindowEvent);
                this.Provider.RegisterProvider(this);
			}

			base.RegisterInterfaces();
		}

        /// <summary>
        /// Gets or sets actions for above
        /// </summary>
		public ActionProvider Provider
		{
			get
			{
				return this.actionProvider;
			}

			set
			{
				// The old provider is disposed before it is replaced, so the default instance
				// created with the field is disposed on the first assignment.
				if (this.actionProvider != null)
				{
					this.actionProvider.Dispose();
				}

				this.actionProvider = value;
			}
		}
		#region "Properties"
		/// <summary>
		/// The Id of this region is read when an item is selected and is sent as regionId with the
		/// open-window event.
		/// </summary>
		public static readonly DependencyProperty RegionProperty = DependencyProperty.Register("Region", typeof(LoadedStackRegion), typeof(OpenWorkspaceOverlay), new UIPropertyMetadata(null));

        /// <summary>
        /// In this class this value is read only in SetupViewModel, where it is passed to
        /// WindowGrouping; when it is false every item gets an empty group name, so all items fall
        /// into one group.
        /// </summary>
        public static readonly DependencyProperty GroupOverlayProperty = DependencyProperty.Register("GroupOverlay", typeof(bool), typeof(OpenWorkspaceOverlay), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ContextOverlayProperty = DependencyProperty.Register("ContextOverlay", typeof(bool), typeof(OpenWorkspaceOverlay), new UIPropertyMetadata(false));

        /// <summary>
        /// Setting this property runs BoundMenuStackChanged, which builds the view; its Id is also
        /// the key the filter checks against each window's AllowedStacks.
        /// </summary>
        public static readonly DependencyProperty BindableMenuStackProperty = DependencyProperty.Register("BindableMenuStack", typeof(Weltezo.Menus.MenuStack), typeof(OpenWorkspaceOverlay), new UIPropertyMetadata(null, BoundMenuStackChanged));

		public LoadedStackRegion Region
		{
			get	{ return (LoadedStackRegion)this.GetValue(OpenWorkspaceOverlay.RegionProperty); }
			set	{ this.SetValue(OpenWorkspaceOverlay.RegionProperty, value); }
		}

        public bool GroupOverlay
        {
            get { return (bool)GetValue(OpenWorkspaceOverlay.GroupOverlayProperty); }
            set { SetValue(OpenWorkspaceOverlay.GroupOverlayProperty, value); }
        }

        public bool ContextOverlay
        {
            get { return (bool)GetValue(OpenWorkspaceOverlay.ContextOverlayProperty); }
            set { SetValue(OpenWorkspaceOverlay.ContextOverlayProperty, value); }
        }

        public MenuStack BindableMenuStack
        {
            get { return (MenuStack)GetValue(OpenWorkspaceOverlay.BindableMenuStackProperty); }
            set { SetValue(OpenWorkspaceOverlay.BindableMenuStackProperty, value); }
        }
        #endregion

        #region "Event handling"

        /// <summary>
        /// When the bound MenuStack property changes
        /// This will be from the MenuManager when the controlMenuStack is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void BoundMenuStackChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // A null or non-MenuStack value returns early and leaves the previous view and live
            // stack in place.
            MenuStack controlMenuStack = args.NewValue as MenuStack;

            if (controlMenuStack == null)
            {
                return;
            }

            MenuManager menuSystem = controlMenuStack.MenuSystem;
            // Ensure the live menu stack is defined
            MenuStack liveMenuStack;

            // The live stack is stored on the MenuManager under a fixed key, so it is created with
            // its main menu only once and then reused by every overlay that shares that manager.
            if (!menuSystem.Stacks.ContainsKey("OpenWorkspaceWindowOverlay"))
            {
                liveMenuStack = menuSystem.CreateStack("OpenWorkspaceWindowOverlay");
                liveMenuStack.NewMainMenu("Expert.OpenWorkspaceOverlay");
            }
            else
            {
                liveMenuStack = menuSystem.Stacks["OpenWorkspaceWindowOverlay"];
            }

            if (controlMenuStack != null)
            {
                var sourceControl = sender as OpenWorkspaceOverlay;
                // The view model is set up before the live stack is attached; the filter lambda
                // reads Menu and BindableMenuStack only when items are filtered.
                sourceControl.SetupViewModel(menuSystem);
                sourceControl.SetMenuStack(liveMenuStack);
            }
		}
		#endregion

        private void SetupViewModel(MenuManager menuSystem)
		{
            ViewModel.UnlimitedItems = true;
            // GetDefaultView returns the one default view WPF keeps for the Items collection, so
            // this filter, grouping and sort also apply to any other binding that uses that
            // default view.
            FilteredItems = CollectionViewSource.GetDefaultView(this.ViewModel.Items);
            // An item passes only if it is a MenuItemViewModel with exactly one child link, that
            // link resolves to a LayoutWindow, and the window allows the bound stack's Id; for
            // example, an item with two child links is hidden.
            FilteredItems.Filter = new Predicate<object>(i =>
                {
                    var miView = i as MenuItemViewModel;
                    if (miView != null)
                    {
                        var info = miView.Info;
                        if (info.ChildMenuLinks.Count == 1)
                        {
                            var windowID = info.ChildMenuLinks[0].MenuId;

                            // The filter resolves windows through this.Menu.Library, while
                            // grouping resolves them through the MenuManager's Library.
                            LayoutWindow window = this.Menu.Library[windowID] as LayoutWindow;
                            if (window != null) {
                                if (window.AllowedStacks.Contains(this.BindableMenuStack.Id)) {
                                    return true;
                                }
                            }
                        }
                    }

                    return false;
                }
            );

            // Grouping by "." hands each item itself to WindowGrouping, which returns the group
            // name; WindowGroupingSort then orders the groups by that name.
            GroupDescription desc = new PropertyGroupDescription(".", new WindowGrouping(menuSystem, this.GroupOverlay));
            desc.CustomSort = new WindowGroupingSort();
            // The same default view is set up again on each stack change, so old group and sort
            // descriptions are cleared first to stop groups nesting and sorts piling up.
            FilteredItems.GroupDescriptions.Clear();
            FilteredItems.GroupDescriptions.Add(desc);

            FilteredItems.SortDescriptions.Clear();
            // Inside each group, items are ordered by Caption in ascending order.
            FilteredItems.SortDescriptions.Add(new SortDescription("Caption", ListSortDirection.Ascending));
		}

        public ICollectionView FilteredItems
		{
			get { return (ICollectionView)GetValue(OpenWorkspaceOverlay.FilteredItemsProperty); }
			set { SetValue(OpenWorkspaceOverlay.FilteredItemsProperty, value); }
		}



        /// <summary>
        /// Stays null until SetupViewModel has run at least once.
        /// </summary>
        public static readonly DependencyProperty FilteredItemsProperty = DependencyProperty.Register("FilteredItems", typeof(ICollectionView), typeof(OpenWorkspaceOverlay), new UIPropertyMetadata(null));

		public override void SelectMenuItemExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			OpenWorkspaceOverlay view = sender as OpenWorkspaceOverlay;
			MenuItemViewModel provider = e.Parameter as MenuItemViewModel;

			if (provider != null)
			{
				// The stack id and region id are read when the item is selected, before the work
				// is queued, so the queued action uses those values.
				string stackId = view.BindableMenuStack.Id;
				var menuSystem = view.BindableMenuStack.MenuSystem;
				string region = view.Region.Id;
				MenuView.menuItemSelectQueue.Invoke(() =>
                    {
                    // menuId stays empty unless the menu has exactly one child link, and in that
                    // case the open-window event is skipped.
                    var menuId = string.Empty;

                    var menu = provider.Info;

                    if (menu.ChildMenuLinks.Count == 1)
                    {
                        menuId = menu.ChildMenuLinks[0].MenuId;
                    }

                    if (menuId != string.Empty)
                    {
                        // The open-window event is fired before the close event and carries the
                        // stack, window and region ids.
                        this.Provider.BeginFireEvent(OpenWorkspaceOverlay.OpenWindowEvent,
                            new ActionParameter("stackId", stackId),
                            new ActionParameter("windowId", menuId),
                            new ActionParameter("regionId", region)
                            );
                    }

                    // The close event fires for every selected MenuItemViewModel, even when no
                    // window id was found.
                    this.Provider.BeginFireEvent(OpenWorkspaceOverlay.CloseOverlayEvent);

					return;
				}
				);
			}
		}
	}
}
