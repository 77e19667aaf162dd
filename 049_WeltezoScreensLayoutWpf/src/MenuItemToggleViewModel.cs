/*
 * Shows a menu item whose property switches between pages, with one option view model per allowed
 * page. SyncData first rebuilds the page option and order tables from the item, then the base sets
 * Info. OnInfoUpdated then turns those tables into Items and sets the position text and the split
 * captions. On a touch menu with more than five options the item switches to pop-up mode. In that
 * mode, selecting the item starts or finishes a property edit through the shared select queue,
 * instead of the plain selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemToggleViewModel : MenuItemViewModel
	{
		public new const string TypeIdName = "MenuItemToggleViewModel";

		private bool popUpOpen;

		private string pageCaption;

		private string optionIndexDisplay;

		private bool popUpMode;

		private int itemsColumns;

		public override string GetTypeId()
		{
			return TypeIdName;
		}

		/// <summary>
		/// Maps each kept page name to its caption. GeneratePageOptions rebuilds it, and
		/// OnInfoUpdated reads it to fill Items.
		/// </summary>
		protected Dictionary<string, MenuCaption> pageOptions = new Dictionary<string, MenuCaption>();

		/// <summary>
		/// Maps each kept page name to its zero-based position among the kept pages. Outside
		/// callers see it only as a copy through PageOrders.
		/// </summary>
		protected Dictionary<string, int> pageOrders = new Dictionary<string, int>();

		private string parentCaption = string.Empty;

		private ObservableCollection<MenuItemToggleOptionViewModel> items = new ObservableCollection<MenuItemToggleOptionViewModel>();

		public MenuItemToggleViewModel(string menustackId)
			: base(menustackId)
		{
		}

		public override void SyncData(WindowMenuViewModel menuModel, TouchStack touchstack, MenuItem info, int index)
		{
			// Options are generated first because the base then sets Info, and the resulting
			// refresh syncs Items from pageOptions. If info is the same object as before, the Info
			// setter does not refresh, so Items keep their earlier sync.
			GeneratePageOptions(menuModel, info);
			base.SyncData(menuModel, touchstack, info, index);
		}

		protected override void OnInfoUpdated()
		{
			base.OnInfoUpdated();
			if (Info != null)
			{
				// Info must be a PagedActionMenuBase; otherwise the cast throws
				// InvalidCastException.
				PagedActionMenuBase toggleMenuItem = ((PagedActionMenuBase)Info).ToggleMenuItem;
				if (toggleMenuItem != null)
				{
					List<string> pageOrder = toggleMenuItem.PageOrder;
					// Shows the one-based position of the current page and the page count. For
					// example, the third of five pages gives "3/5". A page missing from PageOrder
					// gives "0/5", because IndexOf returns -1.
					OptionIndexDisplay = $"{pageOrder.IndexOf(toggleMenuItem.Page) + 1}/{pageOrder.Count}";
				}
				if (Info.Caption == null)
				{
					ParentCaption = string.Empty;
					PageCaption = string.Empty;
				}
				else
				{
					// On touch items every '=' is removed from the parent caption text.
					ParentCaption = (IsTouchItem ? Info.Caption.CaptionParentText.Replace("=", "") : Info.Caption.CaptionParentText);
					PageCaption = Info.Caption.CaptionNoParentText;
				}
				// Each option view model is synced with this toggle, its page name and its
				// caption.
				Items.SyncModels(pageOptions, delegate(KeyValuePair<string, MenuCaption> info, MenuItemToggleOptionViewModel model)
				{
					model.SyncData(this, info.Key, info.Value);
				});
			}
			else
			{
				ParentCaption = string.Empty;
				PageCaption = string.Empty;
				OptionIndexDisplay = string.Empty;
				if (Items != null)
				{
					Items.DisposeAndClear();
				}
			}
		}

		public override void SelectItem()
		{
			// Outside pop-up mode, selection behaves like any menu item.
			if (!PopUpMode)
			{
				base.SelectItem();
				return;
			}
			MenuItem info = Info;
			if (info != null)
			{
				// Which edit event is queued depends on PopUpOpen at the moment SelectItem runs.
				if (PopUpOpen)
				{
					menuItemSelectQueue.Invoke(new StartEditMenuPropertyHandler(StartEditMenuProperty), info, MenuStackId);
				}
				else
				{
					menuItemSelectQueue.Invoke(new FinishEditMenuPropertyHandler(FinishEditMenuProperty), info);
				}
			}
		}

		private void StartEditMenuProperty(MenuItem menuItem, string stackId)
		{
			// The FinishAction passed with the event closes the pop-up by clearing PopUpOpen when
			// the edit ends.
			menuItem.BeginFireEvent("MenuItemModels.BeginEditMenuProperty", new ActionParameter("MenuStackId", stackId), new ActionParameter("FinishAction", (Action)delegate
			{
				PopUpOpen = false;
			}));
		}

		private void FinishEditMenuProperty(MenuItem menuItem)
		{
			menuItem.BeginFireEvent("MenuItemModels.FinishEditMenuProperty", Array.Empty<ActionParameter>());
		}

		/// <summary>
		/// A new dictionary is returned on each read, so callers cannot change the internal table.
		/// </summary>
		public Dictionary<string, int> PageOrders => new Dictionary<string, int>(pageOrders);

		protected virtual void GeneratePageOptions(WindowMenuViewModel menuModel, MenuItem tempInfo)
		{
			// Both tables are cleared first. A null item, or one that is not both toggle and
			// page-bound, therefore ends with no options.
			pageOptions.Clear();
			pageOrders.Clear();
			if (tempInfo != null && ((PagedActionMenuBase)tempInfo).ToggleProperty && ((PagedActionMenuBase)tempInfo).PageBoundToProperty)
			{
				// Example: pages A, Else, B, default, all passing the filter, give A→0 and B→1,
				// with two options.
				int order = 0;
				foreach (string page in ((PagedActionMenuBase)tempInfo).Pages)
				{
					// The "Else" page, the "default" page and pages rejected by the filter are
					// skipped. order counts only the kept pages, so the orders run 0..n-1 with no
					// gaps.
					if (((PagedActionMenuBase)tempInfo).ParseOptionFilter(page) && !(page == "Else") && !(page == "default"))
					{
						MenuCaption pageCaption = tempInfo.GetPage(page).PageCaption;
						pageOptions.Add(page, pageCaption);
						pageOrders.Add(page, order);
						order++;
					}
				}
			}
			// Pop-up mode needs a touch menu and at least six options. Six pages on a touch menu
			// give PopUpMode true and ItemsColumns 6, while five pages stay inline with five
			// columns.
			PopUpMode = (menuModel is WindowTouchMenuViewModel && pageOptions.Count > 5);
			ItemsColumns = pageOptions.Count;
		}

		public ObservableCollection<MenuItemToggleOptionViewModel> Items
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

		public bool PopUpOpen
		{
			get
			{
				return popUpOpen;
			}
			set
			{
				if (popUpOpen != value)
				{
					popUpOpen = value;
					OnPropertyChanged("PopUpOpen");
				}
			}
		}

		public string ParentCaption
		{
			get
			{
				return parentCaption;
			}
			set
			{
				if (parentCaption != value)
				{
					parentCaption = value;
					OnPropertyChanged("ParentCaption");
				}
			}
		}

		public string PageCaption
		{
			get
			{
				return pageCaption;
			}
			set
			{
				if (pageCaption != value)
				{
					pageCaption = value;
					OnPropertyChanged("PageCaption");
				}
			}
		}

		public override string OptionIndexDisplay
		{
			get
			{
				return optionIndexDisplay;
			}
			set
			{
				if (optionIndexDisplay != value)
				{
					optionIndexDisplay = value;
					OnPropertyChanged("OptionIndexDisplay");
				}
			}
		}

		public bool PopUpMode
		{
			get
			{
				return popUpMode;
			}
			set
			{
				if (popUpMode != value)
				{
					popUpMode = value;
					OnPropertyChanged("PopUpMode");
				}
			}
		}

		public int ItemsColumns
		{
			get
			{
				return itemsColumns;
			}
			set
			{
				if (itemsColumns != value)
				{
					itemsColumns = value;
					OnPropertyChanged("ItemsColumns");
				}
			}
		}

		protected override void OnDispose()
		{
			try
			{
				// Child options are disposed before the base disposal, which clears Info.
				Items.DisposeAndClear();
			}
			finally
			{
				base.OnDispose();
			}
		}

		/// <summary>
		/// Matches FinishEditMenuProperty, so it can be queued on menuItemSelectQueue.
		/// </summary>
		public delegate void FinishEditMenuPropertyHandler(MenuItem item);

		/// <summary>
		/// Matches StartEditMenuProperty, so it can be queued with the item and its stack id.
		/// </summary>
		public delegate void StartEditMenuPropertyHandler(MenuItem item, string stackId);
	}
}
