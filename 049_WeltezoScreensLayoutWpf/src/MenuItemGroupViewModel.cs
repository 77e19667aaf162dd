/*
 * Shows a group of menu items as a collection of child view models. There are two routes in. The
 * four-argument SyncData stores the owner menu model and touch stack, then sets Info through the
 * base. The Info refresh then syncs Items from the GroupMenuItem's ChildMenuItems. The
 * seven-argument SyncData instead fills GroupId, Caption, IsSelected and Items from values the
 * caller passes in. Both routes hand SyncModels four functions. They name a view model type for
 * each item, read a view model's type id, create a view model for a type id, and sync a view model
 * with its item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;

namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemGroupViewModel : MenuItemViewModel
	{
		public new const string TypeIdName = "MenuItemGroupViewModel";

		private string groupId;

		private WindowMenuViewModel menuModelOwner;

		private bool isSelected;

		public override string GetTypeId()
		{
			return TypeIdName;
		}

		public MenuItemGroupViewModel()
		{
		}

		public MenuItemGroupViewModel(string menustackId)
			: base(menustackId)
		{
		}

        private TouchStack TouchStack { get; set; }

		private ObservableCollection<MenuItemViewModel> items = new ObservableCollection<MenuItemViewModel>();

		public override void SyncData(WindowMenuViewModel menuModel, TouchStack touchStack, MenuItem info, int index)
		{
			// These must be set before the base call. The base sets Info, and OnInfoUpdated then
			// reads MenuModelOwner.Stack and passes TouchStack to every child.
			MenuModelOwner = menuModel;
			TouchStack = touchStack;
			base.SyncData(menuModel, touchStack, info, index);
		}

		public void SyncData(WindowMenuViewModel menuModel, string stackId, MenuItemViewModel parent, string groupId, string groupCaption, List<MenuItem> groupItems, string optionsFilter)
		{
			GroupId = groupId;
			Caption = groupCaption;
			// The group counts as selected only when its id equals the options filter string
			// exactly.
			IsSelected = GroupId == optionsFilter;
			// A null list leaves Items as they were instead of clearing them.
			if (groupItems != null)
			{
				// Children created on this route get the caller's stack id and parent. Each child
				// is synced with index 0.
				Items.SyncModels(groupItems, (MenuItem item) => WindowMenuViewModel.GetViewModelTypeName(item, stackId), (MenuItemViewModel model) => ((IMenuItemViewModel)model).GetTypeId(), (string typeId) => menuModel.CreateViewModel(typeId, stackId, parent), delegate(MenuItem info, MenuItemViewModel model)
				{
					model.SyncData(menuModel, TouchStack, info, 0);
				});
			}
		}

		protected override void OnInfoUpdated()
		{
			base.OnInfoUpdated();
			GroupMenuItem item = Info as GroupMenuItem;
			if (item != null)
			{
				GroupId = ((ActionEventsBase)item).Id;
				// MenuModelOwner must already be set here, as the four-argument SyncData does
				// before setting Info. An owner without a stack gives the children an empty stack
				// id.
				string menuStackId = (MenuModelOwner.Stack != null) ? MenuModelOwner.Stack.Id : string.Empty;
				// Unlike the other SyncData, children created here get a null parent.
				Items.SyncModels(item.ChildMenuItems, (MenuItem menuItem) => WindowMenuViewModel.GetViewModelTypeName(menuItem, menuStackId), (MenuItemViewModel model) => ((IMenuItemViewModel)model).GetTypeId(), (string typeId) => MenuModelOwner.CreateViewModel(typeId, menuStackId, null), delegate(MenuItem info, MenuItemViewModel model)
				{
					model.SyncData(MenuModelOwner, TouchStack, info, 0);
				});
			}
			else
			{
				// Any Info that is not a GroupMenuItem, null included, clears the id and disposes
				// every child view model.
				GroupId = string.Empty;
				if (Items != null)
				{
					Items.DisposeAndClear();
				}
			}
		}

		public string GroupId
		{
			get
			{
				return groupId;
			}
			set
			{
				if (groupId != value)
				{
					groupId = value;
					OnPropertyChanged("GroupId");
				}
			}
		}

		public WindowMenuViewModel MenuModelOwner
		{
			get
			{
				return menuModelOwner;
			}
			set
			{
				if (menuModelOwner != value)
				{
					menuModelOwner = value;
					OnPropertyChanged("MenuModelOwner");
				}
			}
		}

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				if (isSelected != value)
				{
					isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public ObservableCollection<MenuItemViewModel> Items
		{
			get
			{
				return items;
			}
			set
			{
				if (items != value)
				{
					items = value;
					OnPropertyChanged("Items");
				}
			}
		}

		protected override void OnDispose()
		{
			try
			{
				// The finally block makes base disposal run even if disposing the children throws.
				MenuModelOwner = null;
				Items.DisposeAndClear();
			}
			finally
			{
				base.OnDispose();
			}
		}
	}
}
