/*
 * Hosts a touch menu of handle options in its own menu stack and exposes the current menu's
 * visible groups as filter choices. MenuManager, HandleController and IconController arrive as
 * action parameters and are applied on the UI thread. Assigning Menus builds the settings view
 * model and pushes the option menu, resetting the group filter when needed. SyncOptionFilters then
 * rebuilds OptionFilters from the current menu's groups. ItemsUpdated and
 * HandleOptionsFilterChanged events queue these steps again through the dispatcher. Choosing a
 * filter fires SetGroupFilter through the menu executor and does not edit the list directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using System.Linq;
using Weltezo.General.WpfControlLibrary;


namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("HandleOptionsViewControl")]
	public class HandleOptionsView:
		SkinableScreenControl
	{
		#region Constants

		/// <summary>
		/// menuStackId names the stack the view model creates, optionMenuId names the menu pushed
		/// onto it, and defaultGroupFilter is sent as the fallback with ResetGroupFilter.
		/// </summary>
		private const string menuStackId = "Windows.HandleOptions",
							 optionMenuId = "Expert.HandleOptions.Window",
							 defaultGroupFilter = "handle";

    #endregion


    #region Dependency Properties

    /// <summary>
    /// Null until Menus is assigned, and set back to null when Menus is cleared.
    /// </summary>
    public static readonly DependencyProperty SettingsMenuViewModelProperty = DependencyProperty.Register(
			"SettingsMenuViewModel", typeof(WindowTouchMenuViewModel), typeof(HandleOptionsView),
			new UIPropertyMetadata(null));

		/// <summary>
		/// The constructor creates this collection, and SyncOptionFilters updates it in place so
		/// bound views keep the same instance.
		/// </summary>
		public static readonly DependencyProperty OptionFiltersProperty =
			DependencyProperty.Register("OptionFilters",
										typeof(ObservableCollection<MenuItemGroupViewModel>),
										typeof(HandleOptionsView),
										new PropertyMetadata(null));

		#endregion

		#region Routed Commands

		public static RoutedUICommand SelectOptionsFilter;

		#endregion


		#region Static Construction

		static HandleOptionsView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(HandleOptionsView),
													 new FrameworkPropertyMetadata(typeof(HandleOptionsView)));

			
			SelectOptionsFilter = new RoutedUICommand("Select Options Filter",
													  "SelectOptionsFilter",
													  typeof(HandleOptionsView));
		}

		#endregion

		#region Construction

		public HandleOptionsView():
			base()
			
		{
			// Created first because SyncOptionFilters and Dispose use OptionFilters without a null
			// check.
			OptionFilters = new ObservableCollection<MenuItemGroupViewModel>();

			// Relies on the Provider field initializer having already created the ActionProvider.
			RegisterInterfaces();
			
			CommandBindings.Add(new CommandBinding(SelectOptionsFilter, SelectOptionsFilterExecuted));
			DataContext = this;
		}

		private void RegisterInterfaces()
		{
			// Registers event names with the provider. FinishEditMenuProperty, ResetGroupFilter
			// and SetGroupFilter are the ones this class fires through Menus.Executor.
			Provider.TryRegisterEvent("MenuItemModels.BeginEditMenuProperty");
			Provider.TryRegisterEvent("MenuItemModels.BeginEditTextMenuProperty");
			Provider.TryRegisterEvent("MenuItemModels.FinishEditMenuProperty");
			Provider.TryRegisterEvent("HandleOptions.ResetGroupFilter");
            Provider.TryRegisterEvent("HandleOptions.SetGroupFilter");
        }

        #endregion

        #region Provider

        /// <summary>
        /// The setter disposes the previous provider before replacing it, so Dispose assigning null
        /// also disposes the provider.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
		protected ActionProvider Provider
		{
			get { return actionProvider; }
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


		#region Base

		protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
		{
			// A call from another thread re-posts itself with BeginInvoke, so base handling and
			// all setters below run on the dispatcher thread.
			if (Dispatcher.CheckAccess())
			{
				base.OnPropertyChanged(e);

				switch (e.PropertyId)
				{
					case "MenuManager":
						// Direct casts, so a value of another type throws an exception.
						Menus = (MenuManager)e.NewValue;
						break;
                    case "HandleController":
                        Handles = (HandleController)e.NewValue;
                        break;
					case "IconController":
						IconController = (IconController)e.NewValue;
						break;
				}
			}
			else
			{
				Dispatcher.BeginInvoke((Action)delegate { OnPropertyChanged(e); });
			}
		}

		

		private MenuManager menus;
		public MenuManager Menus
		{
			get { return menus; }
			set
			{
				// Assigning the same manager again is ignored, so the view model is not rebuilt.
				if (menus != value)
				{
					if (menus != null)
					{
						// The old view model is unsubscribed and disposed before the new manager
						// is stored.
						SettingsMenuViewModel.ItemsUpdated -= SettingsMenu_ItemsUpdated;
						SettingsMenuViewModel.Dispose();
						SettingsMenuViewModel = null;
					}

					menus = value;

					if (menus != null)
					{
						SettingsMenuViewModel = new WindowTouchMenuViewModel();
						// CreateStack must run before PushWindowMenu, which reads
						// SettingsMenuViewModel.Stack.
						SettingsMenuViewModel.CreateStack(menus, menuStackId);

						PushWindowMenu();
						
						// The first push and sync run directly above; later item updates rerun
						// PushWindowMenu through this handler.
						SettingsMenuViewModel.ItemsUpdated += SettingsMenu_ItemsUpdated;
					}
				}
			}
		}

		private void SettingsMenu_ItemsUpdated(
			object sender,
			EventArgs e)
		{
			// Queued to run later on the dispatcher instead of inside the event.
			Dispatcher.BeginInvoke(new Action(()=>{PushWindowMenu();}));
		}


		private HandleController handleController;
		public HandleController Handles
		{
			get { return handleController; }
			set
			{
				// Moves the HandleOptionsFilterChanged subscription from the old controller to the
				// new one; null detaches it.
				if (handleController != value)
				{
					if (handleController != null)
					{
                        handleController.HandleOptionsFilterChanged -= Handles_HandleOptionsFilterChanged;
					}

					handleController = value;

					if (handleController != null)
					{
                        handleController.HandleOptionsFilterChanged += Handles_HandleOptionsFilterChanged;
					}
				}
			}
		}

        private void Handles_HandleOptionsFilterChanged(
            object sender,
            EventArgs e)
        {
            // Queued so that the collection changes happen on the UI thread.
            Dispatcher.BeginInvoke(new Action(()=>{ SyncOptionFilters();}));
        }


		private IconController iconController;
		public IconController IconController
		{
			get { return iconController; }
			set
			{
				if (iconController != value)
				{
					iconController = value;
				}
			}
		}

	

		public WindowTouchMenuViewModel SettingsMenuViewModel
		{
			get { return (WindowTouchMenuViewModel)GetValue(SettingsMenuViewModelProperty); }
			set { SetValue(SettingsMenuViewModelProperty, value); }
		}

		public ObservableCollection<MenuItemGroupViewModel> OptionFilters
		{
			get { return (ObservableCollection<MenuItemGroupViewModel>)GetValue(OptionFiltersProperty); }
			set { SetValue(OptionFiltersProperty, value); }
		}

		#endregion

		#region Command Handling

		private void SelectOptionsFilterExecuted(object sender,
												 ExecutedRoutedEventArgs e)
		{
			// Parameters that are not a MenuItemGroupViewModel are ignored.
			var filterGroup = e.Parameter as MenuItemGroupViewModel;
			if (filterGroup != null)
			{
                Menus.Executor.BeginFireEvent("HandleOptions.SetGroupFilter", new ActionParameter("groupFilter", filterGroup.GroupId));
			}
		}

		#endregion

		#region Dispose

		public override void Dispose()
		{
			// Provider = null disposes the provider, Menus = null disposes the settings view
			// model, and Handles = null detaches the filter event.
			Provider = null;
			Menus = null;
            Handles = null;

			// Disposes the filter models before clearing the collection.
			OptionFilters.DisposeAndClear();

			base.Dispose();
		}

		#endregion

		#region Core Functionality

		protected void SyncOptionFilters()
		{
			// Does nothing until a MenuManager has been assigned.
			if(SettingsMenuViewModel != null)
			{
				var groupFilters = SettingsMenuViewModel.Stack.CurrentMenu.Groups;

				// Keeps the groups whose ShowMenuItem(true) is true, sorts them by SortIndex, and
				// brings OptionFilters in line with them, using the callback to fill each paired
				// model.
				OptionFilters.SyncModels(groupFilters
					.Where(g => g.ShowMenuItem(true))
					.OrderBy(group => group.SortIndex),
					 (group, model) =>
					 {
						 // A null caption or stack id becomes an empty string before being passed
						 // to SyncData.
						 var parentCaption = group.Caption.CaptionText ?? "";
						 var stackId = SettingsMenuViewModel.Stack?.Id ?? "";

						 model.SyncData(SettingsMenuViewModel,
									   stackId,
									   null,
									   group.Id,
									   parentCaption,
									   group.ChildMenuItems,
									   SettingsMenuViewModel.Stack.GroupFilterId);
                     });

                // Runs after the filter models are updated and before pop-ups are closed.
                Menus.Executor.BeginFireEvent("MenuItemModels.FinishEditMenuProperty");

				SettingsMenuViewModel.CloseAllOtherPopUps(null);
			}
		}

		private void PushWindowMenu()
		{
			if (SettingsMenuViewModel != null)
			{
				// Runs on every call, including each ItemsUpdated event.
				SettingsMenuViewModel.Stack.PushOrRaise(optionMenuId);

				// Can't set the Default Menu seperately from the current menu in the stack
				// so we'll need to refresh it each time
				if (String.IsNullOrEmpty(SettingsMenuViewModel.Stack.GroupFilterId) ||
					 SettingsMenuViewModel.Stack.CurrentMenu.VisibleItems.Count == 0)
				{
					// Sends defaultGroupFilter as the fallbackFilter parameter.
					Menus.Executor.BeginFireEvent("HandleOptions.ResetGroupFilter", new ActionParameter("fallbackFilter", defaultGroupFilter));
				}

				// Runs whether or not the reset event was fired.
				SyncOptionFilters();
			}
		}

        #endregion
    }
}
