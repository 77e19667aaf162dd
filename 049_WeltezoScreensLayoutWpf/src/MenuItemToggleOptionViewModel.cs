/*
 * Models one page choice in a toggle item's list. SyncData copies the page's Id, caption and icon,
 * highlights the entry when it is the parent's current page and values are not mixed, and sets its
 * First, Middle or Last position from the parent's page orders. ToggleItemPage switches the
 * parent's bound property to this page, closes the parent's pop-up and ends the edit.
 */
using System.Windows;

using Weltezo.Menus;
using Weltezo.General.IconLibrary;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemToggleOptionViewModel : ViewModelBase
	{		
		public MenuItemToggleOptionViewModel()
		{}

		/// <summary>
		/// The caption and its icon must be non-null. Parent is assigned first because the
		/// highlight and SetOrder both read it.
		/// </summary>
		public void SyncData(MenuItemToggleViewModel menuItemToggleViewModel, string pageId, MenuCaption caption)
		{
			this.Parent = menuItemToggleViewModel;
			this.PageId = pageId;
			this.PageCaption = caption.CaptionNoParentText;
			IconName = caption.Icon.Key;

			var mixedValues = Parent.Info.ContextProperty is MenuProperty && ((MenuProperty)Parent.Info.ContextProperty).MixedValues;
			// A mixed-value property never highlights any option, even the current page.
			MenuHighlight = Parent.Info.CurrentPage != null && ((Parent.Info.CurrentPage.Id == PageId) && !mixedValues);
			SetOrder();
		}

		private void SetOrder()
		{ 
			// With 3 pages ordered 0, 1 and 2, the entries become First, Middle and Last. With one
			// page, Order keeps its current value, which defaults to MiddleItem. The PageId must
			// be a key in PageOrders.
			if(Parent.PageOrders.Count > 1)
			{
				if (Parent.PageOrders[PageId] == 0)
				{
					Order = ItemOrder.FirstItem;
				}
				else if (Parent.PageOrders[PageId] == Parent.PageOrders.Count - 1)
				{
					Order = ItemOrder.LastItem;
				}
				else
				{
					Order = ItemOrder.MiddleItem;
				}
			}
		}

		private MenuItemToggleViewModel parent;
		public MenuItemToggleViewModel Parent 
		{
			get { return this.parent; }
			set 
			{
				this.parent = value;
			}
		}

		private string pageId;
		public string PageId
		{
			get { return this.pageId; }
			set 
			{ 
				if(this.pageId != value)
				{
					this.pageId = value;
					this.OnPropertyChanged("PageId");
				}
			}
		}

		private string pageCaption;
		public string PageCaption
		{
			get { return this.pageCaption; }
			set
			{
				if (this.pageCaption != value)
				{
					this.pageCaption = value;
					this.OnPropertyChanged("PageCaption");
				}
			}
		}

		private bool menuHighlight;
		public bool MenuHighlight
		{
			get { return this.menuHighlight; }
			set
			{
				if (this.menuHighlight != value)
				{
					this.menuHighlight = value;
					this.OnPropertyChanged("MenuHighlight");
				}
			}
		}

		private ItemOrder order = ItemOrder.MiddleItem;
		public ItemOrder Order
		{
			get
			{
				return this.order;
			}
			set
			{
				if (this.order != value)
				{
					this.order = value;
					this.OnPropertyChanged("Order");
				}
			}
		}

		private string iconName = string.Empty;
		public string IconName
		{
			get { return this.iconName; }
			set
			{
				if (this.iconName != value)
				{
					this.iconName = value;
					this.OnPropertyChanged("IconName");
				}
			}
		}

		public void ToggleItemPage()
		{
			// If the parent's Info is not a PagedActionMenuBase, the tap does nothing.
			var parentItem = Parent.Info as PagedActionMenuBase;
			if (parentItem != null)
			{
				parentItem.ToggleBoundPropertyStatetoPage(PageId);
				Parent.PopUpOpen = false;

				parentItem.BeginFireEvent("MenuItemModels.FinishEditMenuProperty");
			}
		}
	}
}
