/*
 * Shows the user-settings screen for a touch UI. It builds a settings menu stack from a
 * MenuManager, lists the users from a UserController, tracks the current user and shows a
 * lock-screen background image. OnPropertiesChanged reads controllers from the Properties
 * dictionary and hands them to the Menus, Handles, Icons and Users setters, which rebuild the view
 * models they feed. Controller events and calls from other threads are sent back through the
 * Dispatcher before touching bound properties. Command handlers fire named events through
 * ContextExecutor, and almost all of them fire "UserSettingsViewControl.RemoveMenus" first.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Weltezo.Acw.Graphics;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Users;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("UserSettingsViewControl")]
	public class UserSettingsViewControl : SkinableScreenControl
	{
		public static System.Windows.Input.RoutedUICommand SelectOptionsFilter = new System.Windows.Input.RoutedUICommand("Select Options Filter", "SelectOptionsFilter", typeof(UserSettingsViewControl));
		public static System.Windows.Input.RoutedUICommand AddUser = new System.Windows.Input.RoutedUICommand("Add User", "AddUser", typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl));
		public static System.Windows.Input.RoutedUICommand SwitchUser = new System.Windows.Input.RoutedUICommand("Switch User", "SwitchUser", typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl));
		public static System.Windows.Input.RoutedUICommand ImportUser = new System.Windows.Input.RoutedUICommand("Import User", "ImportUser", typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl));
		public static System.Windows.Input.RoutedUICommand LegendUser = new System.Windows.Input.RoutedUICommand("Legend User", "LegendUser", typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl));
		private const string menuStackId = "Windows.UserSettings";
		public static readonly System.Windows.DependencyProperty BackgroundImageSourceProperty;
		/// <summary>
		/// Titan id of the lock-screen image now shown. Zero means no image is loaded, so the next
		/// SetBackgroundImage call tries to load again.
		/// </summary>
		private int lockScreenImageId;
		private MenuManager menus;
		private UserController users;
		private IconController iconController;
		public static readonly System.Windows.DependencyProperty SettingsMenuViewModelProperty;
		public static readonly System.Windows.DependencyProperty OptionFiltersProperty;
		public static readonly System.Windows.DependencyProperty UsersListProperty;
		public static readonly System.Windows.DependencyProperty CurrentUserProperty;
		private System.Delegate SyncUsersListDelegate;
		public static readonly System.Windows.DependencyProperty SwitchingUserProperty;
		protected Weltezo.Menus.Providers.ActionProvider actionProvider = new Weltezo.Menus.Providers.ActionProvider();
		/// <summary>
		/// Group id that filters the settings menu stack. It starts as "general" until a
		/// SelectOptionsFilter command picks another group.
		/// </summary>
		private string selectedOptionsFilter = "general";
		/// <summary>
		/// Registers the dependency properties bound by the control template. The DefaultStyleKey
		/// override makes WPF look up the theme style keyed by this type rather than the base
		/// type's style.
		/// </summary>
		static UserSettingsViewControl()
		{
			Weltezo.Screens.Touch.Controls.UserSettingsViewControl.BackgroundImageSourceProperty = System.Windows.DependencyProperty.Register("BackgroundImageSource", typeof(ImageSource), typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.OnImageSourceChanged)));
			Weltezo.Screens.Touch.Controls.UserSettingsViewControl.SettingsMenuViewModelProperty = System.Windows.DependencyProperty.Register("SettingsMenuViewModel", typeof(WindowTouchMenuViewModel), typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl), new UIPropertyMetadata(null));
			Weltezo.Screens.Touch.Controls.UserSettingsViewControl.OptionFiltersProperty = System.Windows.DependencyProperty.Register("OptionFilters", typeof(ObservableCollection<MenuItemGroupViewModel>), typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl), new PropertyMetadata(null));
			Weltezo.Screens.Touch.Controls.UserSettingsViewControl.UsersListProperty = System.Windows.DependencyProperty.Register("UsersList", typeof(ObservableCollection<UserHandleViewModel>), typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl), new PropertyMetadata(null));
			Weltezo.Screens.Touch.Controls.UserSettingsViewControl.CurrentUserProperty = System.Windows.DependencyProperty.Register("CurrentUser", typeof(UserHandleViewModel), typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl), new PropertyMetadata(null));
			Weltezo.Screens.Touch.Controls.UserSettingsViewControl.SwitchingUserProperty = System.Windows.DependencyProperty.Register("SwitchingUser", typeof(bool), typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl), new PropertyMetadata(false, new PropertyChangedCallback(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.OnSwitchingUserChanged)));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl), new FrameworkPropertyMetadata(typeof(Weltezo.Screens.Touch.Controls.UserSettingsViewControl)));
		}

		/// <summary>
		/// The collections and a placeholder CurrentUser exist before any binding or controller
		/// arrives. SyncUsersList later replaces CurrentUser with a list item, or with null if no
		/// item matches. The sync delegate is created once and reused for every dispatcher call.
		/// </summary>
		public UserSettingsViewControl()
		{
			this.OptionFilters = new ObservableCollection<MenuItemGroupViewModel>();
			this.UsersList = new ObservableCollection<UserHandleViewModel>();
			this.CurrentUser = new UserHandleViewModel();
			this.SyncUsersListDelegate = new System.Action(this.SyncUsersList);
			this.RegisterInterfaces();
			this.CommandBindings.Add(new System.Windows.Input.CommandBinding(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.SelectOptionsFilter, new System.Windows.Input.ExecutedRoutedEventHandler(this.SelectOptionsFilterExecuted)));
			this.CommandBindings.Add(new System.Windows.Input.CommandBinding(Weltezo.Screens.Touch.Controls.GlobalUICommands.SelectUser, new System.Windows.Input.ExecutedRoutedEventHandler(this.SelectUserExecuted)));
			this.CommandBindings.Add(new System.Windows.Input.CommandBinding(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.AddUser, new System.Windows.Input.ExecutedRoutedEventHandler(this.AddUserExecuted)));
			this.CommandBindings.Add(new System.Windows.Input.CommandBinding(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.SwitchUser, new System.Windows.Input.ExecutedRoutedEventHandler(this.SwitchUserExecuted)));
			this.CommandBindings.Add(new System.Windows.Input.CommandBinding(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.ImportUser, new System.Windows.Input.ExecutedRoutedEventHandler(this.ImportUserExecuted)));
			this.CommandBindings.Add(new System.Windows.Input.CommandBinding(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.LegendUser, new System.Windows.Input.ExecutedRoutedEventHandler(this.LegendUserExecuted)));
		}

		/// <summary>
		/// Registers on the Provider each event name that the command handlers fire, plus the three
		/// MenuItemModels edit events.
		/// </summary>
		private void RegisterInterfaces()
		{
			this.Provider.TryRegisterEvent("MenuItemModels.BeginEditMenuProperty");
			this.Provider.TryRegisterEvent("MenuItemModels.BeginEditTextMenuProperty");
			this.Provider.TryRegisterEvent("MenuItemModels.FinishEditMenuProperty");
			this.Provider.TryRegisterEvent("UserSettingsViewControl.AddUser");
			this.Provider.TryRegisterEvent("UserSettingsViewControl.SwitchUser");
			this.Provider.TryRegisterEvent("UserSettingsViewControl.RemoveMenus");
			this.Provider.TryRegisterEvent("UserSettingsViewControl.SetUser");
			this.Provider.TryRegisterEvent("UserSettingsViewControl.LegendUser");
			this.Provider.TryRegisterEvent("UserSettingsViewControl.LegendUserError");
			this.Provider.TryRegisterEvent("UserSettingsViewControl.ImportUser");
		}
		private static void OnImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			((Weltezo.Screens.Touch.Controls.UserSettingsViewControl)sender).BackgroundImageSource = (ImageSource)e.NewValue;
		}

		public ImageSource BackgroundImageSource
		{
			get
			{
				return (ImageSource)base.GetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.BackgroundImageSourceProperty);
			}
			set
			{
				base.SetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.BackgroundImageSourceProperty, value);
			}
		}
		/// <summary>
		/// Runs only on the UI thread. Calls from other threads queue themselves again through
		/// BeginInvoke and return. Users is assigned after Handles and Icons, so the SyncUsersList
		/// that its setter starts already sees both. When "Lockscreen" is present, the image is
		/// reloaded and the method returns.
		/// </summary>
		protected override void OnPropertiesChanged()
		{
			if (base.Dispatcher.CheckAccess())
			{
				if (this.Properties != null)
				{
					base.OnPropertiesChanged();
					if (this.Properties.ContainsKey("MenuManager"))
					{
						this.Menus = (this.Properties["MenuManager"].Value as MenuManager);
					}
					if (this.Properties.ContainsKey("HandleController"))
					{
						this.Handles = (this.Properties["HandleController"].Value as Weltezo.Titan.Controllers.Handles.HandleController);
					}
					if (this.Properties.ContainsKey("IconController"))
					{
						this.Icons = (this.Properties["IconController"].Value as IconController);
					}
					if (this.Properties.ContainsKey("UserController"))
					{
						this.Users = (this.Properties["UserController"].Value as Weltezo.Titan.Controllers.Users.UserController);
					}
					if (this.Properties.ContainsKey("Lockscreen"))
					{
						this.SetBackgroundImage();
						return;
					}
				}
			}
			else
			{
				// VoidHandler takes no arguments, so an empty argument array is passed.
				base.Dispatcher.BeginInvoke(new Weltezo.Menus.VoidHandler(this.OnPropertiesChanged), new object[0]);
			}
		}

		/// <summary>
		/// Loads the lock-screen background from the icon store, or sets an empty BitmapImage. The
		/// skip test uses the user setting's image id, but the id actually loaded and stored comes
		/// from the "Lockscreen" property value. Example: setting id 7 and stored id 7 returns at
		/// once. Setting id 7 and stored id 0 loads again. A null image or an IOException falls
		/// through to the reset below, so the next call tries again.
		/// </summary>
		private void SetBackgroundImage()
		{
			if (this.Users != null)
			{
				int userSettingsImageId = AcwGraphicId.ConvertToTitanId(this.Users.UserSettings.LockScreenImage);
				// An id of zero or below skips loading and falls through to the empty image. An id
				// equal to the last loaded id keeps the current image.
				if (userSettingsImageId > 0 && this.lockScreenImageId == userSettingsImageId)
				{
					return;
				}
				if (userSettingsImageId > 0)
				{
					// Only a WpfIconController can read images from the store. With any other
					// controller, or none, the empty image is used.
					WpfIconController wpfIconController = this.Icons as WpfIconController;
					if (wpfIconController != null)
					{
						try
						{
							this.lockScreenImageId = AcwGraphicId.ConvertToTitanId(this.Properties["Lockscreen"].Value);
							ImageSource imageSource = WpfIconController.GetImage(wpfIconController.GetImageSourceFromStore(this.lockScreenImageId));
							if (imageSource != null)
							{
								this.BackgroundImageSource = imageSource;
								return;
							}
						}
						catch (IOException ex)
						{
							ExceptionManager.LogException(ex, TraceEventType.Error);
						}
					}
				}
			}
			// Resetting to zero here keeps the stored id from matching a later setting, so a
			// failed or skipped load is never taken as already loaded.
			this.lockScreenImageId = 0;
			this.BackgroundImageSource = new BitmapImage();
		}
		/// <summary>
		/// Assigning a new provider disposes the one it replaces.
		/// </summary>
		protected Weltezo.Menus.Providers.ActionProvider Provider
		{
			get
			{
				return this.actionProvider;
			}
			set
			{
				if (this.actionProvider != null)
				{
					this.actionProvider.Dispose();
				}
				this.actionProvider = value;
			}
		}
		/// <summary>
		/// Setting a different manager disposes the old settings menu view model first. With a
		/// non-null manager it builds a new one on the "Windows.UserSettings" stack, raises the
		/// "Expert.UserSettings.Window" menu and then fills OptionFilters. Setting null, as Dispose
		/// does, only tears down.
		/// </summary>
		public MenuManager Menus
		{
			get
			{
				return this.menus;
			}
			set
			{
				if (this.menus != value)
				{
					if (this.menus != null)
					{
						this.SettingsMenuViewModel.Dispose();
						this.SettingsMenuViewModel = null;
					}
					this.menus = value;
					if (this.menus != null)
					{
						this.SettingsMenuViewModel = new WindowTouchMenuViewModel();
						this.SettingsMenuViewModel.CreateStack(this.menus, "Windows.UserSettings");
						this.SettingsMenuViewModel.Stack.PushOrRaise("Expert.UserSettings.Window");
						this.SyncOptionFilters();
					}
				}
			}
		}

		/// <summary>
		/// Moves the UsersChanged and CurrentUserChanged handlers from the old controller to the
		/// new one. A new controller also refreshes the background image. SyncUsersList runs even
		/// when the value is null, but then it leaves the list unchanged.
		/// </summary>
		public UserController Users
		{
			get
			{
				return this.users;
			}
			set
			{
				if (this.users != value)
				{
					if (this.users != null)
					{
						this.users.UsersChanged -= new EventHandler(this.users_UsersChanged);
						this.users.CurrentUserChanged -= new EventHandler(this.users_CurrentUserChanged);
					}
					this.users = value;
					if (this.users != null)
					{
						this.users.UsersChanged += new EventHandler(this.users_UsersChanged);
						this.users.CurrentUserChanged += new EventHandler(this.users_CurrentUserChanged);
						this.SetBackgroundImage();
					}
					this.SyncUsersList();
				}
			}
		}
		/// <summary>
		/// The controller may raise this on another thread, so the list is synced through the
		/// Dispatcher.
		/// </summary>
		private void users_UsersChanged(object sender, EventArgs e)
		{
			base.Dispatcher.BeginInvoke(this.SyncUsersListDelegate, new object[0]);
		}

		private void users_CurrentUserChanged(object sender, EventArgs e)
		{
			base.Dispatcher.BeginInvoke(this.SyncUsersListDelegate, new object[0]);
		}

		private Weltezo.Titan.Controllers.Handles.HandleController Handles
		{
			get;
			set;
		}

		/// <summary>
		/// Changing the icon controller reloads the background, because image loading depends on
		/// it.
		/// </summary>
		private IconController Icons
		{
			get
			{
				return this.iconController;
			}
			set
			{
				if (this.iconController != value)
				{
					this.iconController = value;
					this.SetBackgroundImage();
				}
			}
		}
		public WindowTouchMenuViewModel SettingsMenuViewModel
		{
			get
			{
				return (WindowTouchMenuViewModel)base.GetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.SettingsMenuViewModelProperty);
			}
			set
			{
				base.SetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.SettingsMenuViewModelProperty, value);
			}
		}

		public ObservableCollection<MenuItemGroupViewModel> OptionFilters
		{
			get
			{
				return (ObservableCollection<MenuItemGroupViewModel>)base.GetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.OptionFiltersProperty);
			}
			set
			{
				base.SetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.OptionFiltersProperty, value);
			}
		}

		/// <summary>
		/// Applies the selected group filter to the stack, then syncs OptionFilters with the
		/// current menu's groups ordered by SortIndex. Each group model gets the stack id and the
		/// caption text. A null caption or a null stack becomes an empty string. Afterwards it
		/// fires FinishEditMenuProperty through the menu executor and closes every open popup. Does
		/// nothing until Menus has created the settings menu view model.
		/// </summary>
		protected void SyncOptionFilters()
		{
			if (this.SettingsMenuViewModel != null)
			{
				this.SettingsMenuViewModel.SetStackGroupFilter(this.SelectedOptionsFilter);
				System.Collections.Generic.IEnumerable<GroupMenuItem> groups = this.SettingsMenuViewModel.Stack.CurrentMenu.Groups;
				ViewModelExtensions.SyncModels<GroupMenuItem, MenuItemGroupViewModel>(this.OptionFilters, from @group in groups
				orderby @group.SortIndex
				select @group, delegate(GroupMenuItem group, MenuItemGroupViewModel model)
				{
					string captionText = (group.Caption.CaptionText != null) ? group.Caption.CaptionText : string.Empty;
					string stackId = (this.SettingsMenuViewModel.Stack != null) ? this.SettingsMenuViewModel.Stack.Id : string.Empty;
					model.SyncData(this.SettingsMenuViewModel, stackId, null, group.Id, captionText, group.ChildMenuItems, this.SelectedOptionsFilter);
				});
				this.Menus.Executor.BeginFireEvent("MenuItemModels.FinishEditMenuProperty", new Weltezo.Menus.ActionParameter[0]);
				this.SettingsMenuViewModel.CloseAllOtherPopUps(null);
			}
		}
		/// <summary>
		/// Only a real change reapplies the filter and resyncs the groups, so selecting the same
		/// group twice does nothing.
		/// </summary>
		public string SelectedOptionsFilter
		{
			get
			{
				return this.selectedOptionsFilter;
			}
			set
			{
				if (this.selectedOptionsFilter != value)
				{
					this.selectedOptionsFilter = value;
					this.OnSelectedOptionsFilterChanged();
				}
			}
		}
		private void OnSelectedOptionsFilterChanged()
		{
			this.SettingsMenuViewModel.SetStackGroupFilter(this.SelectedOptionsFilter);
			this.SyncOptionFilters();
		}

		/// <summary>
		/// Parameters that are not MenuItemGroupViewModel instances are ignored.
		/// </summary>
		private void SelectOptionsFilterExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			MenuItemGroupViewModel menuItemGroupViewModel = e.Parameter as MenuItemGroupViewModel;
			if (menuItemGroupViewModel != null)
			{
				this.SelectedOptionsFilter = menuItemGroupViewModel.GroupId;
			}
		}

		public ObservableCollection<UserHandleViewModel> UsersList
		{
			get
			{
				return (ObservableCollection<UserHandleViewModel>)base.GetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.UsersListProperty);
			}
			set
			{
				base.SetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.UsersListProperty, value);
			}
		}

		public UserHandleViewModel CurrentUser
		{
			get
			{
				return (UserHandleViewModel)base.GetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.CurrentUserProperty);
			}
			set
			{
				base.SetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.CurrentUserProperty, value);
			}
		}

		/// <summary>
		/// Syncs UsersList with every user handle from the controller. Each model gets the handle
		/// and icon controllers, its handle and a Selected flag that is true when its TitanId
		/// equals CurrentUserId. CurrentUser then becomes the first list item with that id, or null
		/// if none matches.
		/// </summary>
		protected void SyncUsersList()
		{
			if (this.Users != null)
			{
				ViewModelExtensions.SyncModels<Weltezo.Titan.Controllers.Handles.Custom.UserHandle, UserHandleViewModel>(this.UsersList, this.Users.GetAllUserHandles(), delegate(Weltezo.Titan.Controllers.Handles.Custom.UserHandle handle, UserHandleViewModel model)
				{
					model.Controller = this.Handles;
					model.IconController = this.Icons;
					model.Selected = (model.TitanId == this.Users.CurrentUserId);
					model.Handle = handle;
				});
				this.CurrentUser = this.UsersList.FirstOrDefault((UserHandleViewModel model) => model.TitanId == this.Users.CurrentUserId);
			}
		}

		public bool SwitchingUser
		{
			get
			{
				return (bool)base.GetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.SwitchingUserProperty);
			}
			set
			{
				base.SetValue(Weltezo.Screens.Touch.Controls.UserSettingsViewControl.SwitchingUserProperty, value);
			}
		}
		/// <summary>
		/// Fires RemoveMenus only when the value turns false. WPF calls this only when the value
		/// actually changes, so setting false twice fires once.
		/// </summary>
		private static void OnSwitchingUserChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Weltezo.Screens.Touch.Controls.UserSettingsViewControl userSettingsViewControl = sender as Weltezo.Screens.Touch.Controls.UserSettingsViewControl;
			if (userSettingsViewControl != null && !userSettingsViewControl.SwitchingUser)
			{
				userSettingsViewControl.ContextExecutor.BeginFireEvent("UserSettingsViewControl.RemoveMenus", new Weltezo.Menus.ActionParameter[0]);
			}
		}
		/// <summary>
		/// Callable from any thread, because it sends itself to the Dispatcher. It is used as the
		/// switch-user finish callback.
		/// </summary>
		private void ClosePopUps()
		{
			if (base.Dispatcher.CheckAccess())
			{
				this.SwitchingUser = false;
				return;
			}
			base.Dispatcher.BeginInvoke(new Weltezo.Menus.VoidHandler(this.ClosePopUps), new object[0]);
		}

		/// <summary>
		/// ClosePopUps may already fire RemoveMenus through OnSwitchingUserChanged if SwitchingUser
		/// was true, so RemoveMenus can go out twice before SetUser gets the chosen user's TitanId.
		/// </summary>
		private void SelectUserExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			UserHandleViewModel userHandleViewModel = e.Parameter as UserHandleViewModel;
			if (userHandleViewModel != null)
			{
				this.ClosePopUps();
				this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.RemoveMenus", new Weltezo.Menus.ActionParameter[0]);
				this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.SetUser", new Weltezo.Menus.ActionParameter[]
				{
					new Weltezo.Menus.ActionParameter("userId", userHandleViewModel.TitanId)
				});
			}
		}

		private void AddUserExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.RemoveMenus", new Weltezo.Menus.ActionParameter[0]);
			this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.AddUser", new Weltezo.Menus.ActionParameter[0]);
		}

		/// <summary>
		/// The switch handler receives a FinishAction. Calling it resets SwitchingUser on the UI
		/// thread, which fires RemoveMenus again.
		/// </summary>
		private void SwitchUserExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.RemoveMenus", new Weltezo.Menus.ActionParameter[0]);
			this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.SwitchUser", new Weltezo.Menus.ActionParameter[]
			{
				new Weltezo.Menus.ActionParameter("FinishAction", new System.Action(delegate
				{
					this.ClosePopUps();
				}))
			});
		}

		private void ImportUserExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.RemoveMenus", new Weltezo.Menus.ActionParameter[0]);
			this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.ImportUser", new Weltezo.Menus.ActionParameter[0]);
		}

		/// <summary>
		/// A user whose info section is "Weltezo.Expert.Panel" gets LegendUserError instead.
		/// Otherwise LegendUser gets a one-element sequence holding the current user's handle.
		/// Menus are removed in both cases.
		/// </summary>
		private void LegendUserExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// RemoveMenus fires before the null check, so menus are removed even when there is no
			// current user and no further event is sent.
			this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.RemoveMenus", new Weltezo.Menus.ActionParameter[0]);
			if (this.CurrentUser == null)
			{
				return;
			}
			if (this.CurrentUser.UserInfo != null)
			{
				var info = this.CurrentUser.UserInfo.Info;
				if (info?.PropertySectionId == "Weltezo.Expert.Panel")
				{
					this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.LegendUserError", new Weltezo.Menus.ActionParameter[0]);
					return;
				}
			}
			this.ContextExecutor.BeginFireEvent("UserSettingsViewControl.LegendUser", new Weltezo.Menus.ActionParameter[]
			{
				new Weltezo.Menus.ActionParameter("handles", Enumerable.Repeat<Weltezo.Titan.Controllers.Handles.Handle>(this.CurrentUser.Handle, 1))
			});
		}
		/// <summary>
		/// Clearing Menus disposes the settings menu view model, and clearing Users detaches the
		/// controller event handlers. The finally block makes sure base.Dispose runs even if either
		/// step throws.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				this.Menus = null;
				this.Users = null;
			}
			finally
			{
				base.Dispose();
			}
		}
	}
}
