/*
 * Models a menu item that opens a pop-up and shows the touch stack's current menu inside it as
 * grouped child view models. PopUpOpen and the PopUpMenuItem's PopUpState are kept in step in both
 * directions: info updates copy the state into PopUpOpen, and the PopUpOpen setter pushes changes
 * back to the menu item. Child rebuilds run on the window model's dispatcher thread and are
 * triggered when a stack is assigned or its MenuChanged event fires. SyncData must set the window
 * model before the stack, because the rebuild does nothing until that model exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using Weltezo.Acw.Titan;
using Weltezo.General.IconLibrary;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;

namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemMenuLinkViewModel : MenuItemViewModel
	{		
		public const string TypeIdName = "MenuItemMenuLinkViewModel";
		public override string GetTypeId()
		{
			return TypeIdName;
		}

		/// <summary>
		/// The handler is removed from the old stack before it is added to the new one, so only the
		/// assigned stack drives rebuilds. Each assignment, even of the same stack, starts a child
		/// resync.
		/// </summary>
		public TouchStack TouchStack
		{
			get 
			{ 
				return this.touchStack; 
			}
			set
			{
				if (this.touchStack != null)
				{
					this.touchStack.MenuChanged -= new EventHandler<MenuChangedEventArgs>(OnTouchMenuChanged);
				}
				this.touchStack = value;
				if (this.touchStack != null)
				{
					this.touchStack.MenuChanged += new EventHandler<MenuChangedEventArgs>(OnTouchMenuChanged);
				}
				this.SyncChildItems();
			}
		}

		private void OnTouchMenuChanged(object sender, MenuChangedEventArgs e)
		{
			SyncChildItems();
		}

		private WindowMenuViewModel WindowViewModel { get; set; }
		/// <summary>
		/// This is only usable after SyncData has stored the window model. SyncChildItems checks
		/// for that model before it reads this property.
		/// </summary>
		public Dispatcher Dispatcher { get { return WindowViewModel.Dispatcher; } }

		/// <summary>
		/// At this point WindowViewModel is still null, so the resync started by the TouchStack
		/// setter does nothing. Children are built on the first SyncData.
		/// </summary>
		public MenuItemMenuLinkViewModel(string stackId, TouchStack popupStack)
			: base(stackId)
		{
			this.TouchStack = popupStack;
		}

		public override void SyncData(WindowMenuViewModel menuModel, TouchStack stack, MenuItem info, int index)
		{
			// This is set before TouchStack, because the stack setter's SyncChildItems returns at
			// once without a window model.
			this.WindowViewModel = menuModel;
			this.TouchStack = stack;
			base.SyncData(menuModel, stack, info, index);
		}

		protected override void OnInfoUpdated()
		{
			base.OnInfoUpdated();
			if (Info != null)
			{
				if (Info.Caption != null)
				{
					var page = Info.GetPage(Info.Page);
					var parentText = page != null ? page.PageCaption.CaptionParentText : string.Empty;
					ParentCaption = IsTouchItem ? parentText.Replace("=", "") : parentText;
					// Mixed values across the selection are shown as "*".
					PageCaption = MixedValues ? "*" : Info.Caption.CaptionNoParentText;
				}
				else
				{
					ParentCaption = string.Empty;
					PageCaption = string.Empty;
				}
				// Info is cast directly, so this model expects a PopUpMenuItem. When the state is
				// Visible or Hidden, the SyncItemPageWithPopUpOpen call made by the setter finds
				// nothing to change.
				PopUpOpen = ((PopUpMenuItem)Info).PopUpState == VisibilityMode.Visible;
			}
			else
			{
				ParentCaption = string.Empty;
				PageCaption = string.Empty;
				PopUpOpen = false;
				// With no Info, the child group models are disposed so that no stale menu stays in
				// the pop-up.
				if (Items != null)
				{
					Items.DisposeAndClear();
				}
			}
		}

		/// <summary>
		/// Selecting the item toggles the pop-up: a visible pop-up is closed and ends the edit, and
		/// a hidden one is shown again.
		/// </summary>
		protected override void PostMenuItemSelected()
		{
			var popUpMenuItem = this.Info as PopUpMenuItem;
			if (popUpMenuItem != null)
			{
				if (popUpMenuItem.PopUpState == VisibilityMode.Visible)
				{
					ClosePopupMenu();
				}
				else
				{
					// Popup closed due to something else open, reopen the pop up
					popUpMenuItem.PopUpState = VisibilityMode.Visible;
				}
			}
		}

		/// <summary>
		/// Hides the pop-up on the menu item and fires the finish-edit event. Both the selection
		/// path and the PopUpOpen setter use it.
		/// </summary>
		public void ClosePopupMenu()
		{
			var popUpMenuItem = this.Info as PopUpMenuItem;
			if (popUpMenuItem != null)
			{
				popUpMenuItem.PopUpState = VisibilityMode.Hidden;
				popUpMenuItem.BeginFireEvent("MenuItemModels.FinishEditMenuProperty");
			}
		}

		protected void SyncChildItems()
		{
			if (Info != null && this.WindowViewModel != null)
			{
				// Items is bound to the view, so the rebuild has to run on the dispatcher thread.
				// Calls from other threads post themselves back there and return.
				if (Dispatcher.CheckAccess())
				{
 					if (TouchStack != null && TouchStack.CurrentMenu != null)
					{
						// Each group item becomes its own entry keyed by its Id, and every other
						// item goes under the empty key in visit order. For example, visible [A,
						// G1, B] gives {"G1": G1's children, "": [A, B]}. Two groups with the same
						// Id make Add throw.
						var items = new Dictionary<string, List<MenuItem>>();

						// ToArray takes a copy first, so the loop walks a fixed list of the
						// visible items.
						foreach(var item in TouchStack.CurrentMenu.VisibleItems.ToArray())
						{
							var groupItem = item as GroupMenuItem;
							if (groupItem != null)
							{
								items.Add(groupItem.Id, groupItem.ChildMenuItems);
							}
							else
							{
								if (!items.ContainsKey(string.Empty))
								{
									items.Add(string.Empty, new List<MenuItem>());
								}
								items[string.Empty].Add(item);
							}
						}

						// Each group model receives the window model, the stack Id, this item as
						// its parent, the group key and that group's items.
						Items.SyncModels(items, (info, model) => model.SyncData(WindowViewModel, this.TouchStack.Id, this, info.Key, string.Empty, info.Value, null));
					}
					else
					{
						// With no stack or no current menu, the children are dropped and the
						// pop-up is closed, which also closes the menu item through the PopUpOpen
						// setter.
						Items.DisposeAndClear();
						PopUpOpen = false;
					}
				}
				else
				{
					Dispatcher.BeginInvoke(new VoidHandler(SyncChildItems));
				}
			}
		}
		private ObservableCollection<MenuItemGroupViewModel> items = new ObservableCollection<MenuItemGroupViewModel>();
		public ObservableCollection<MenuItemGroupViewModel> Items
		{
			get { return this.items; }
			set 
			{
				if (this.items != value)
				{
					this.items = value;
					this.OnPropertyChanged("Items");
				}
			}
		}

		private bool popUpOpen = false;
		/// <summary>
		/// The view can open or close the pop-up through this binding. A real change is pushed back
		/// to the menu item, so both sides agree.
		/// </summary>
		public bool PopUpOpen 
		{
			get
			{
				return this.popUpOpen;
			}
			set
			{
				if (this.popUpOpen != value)
				{
					this.popUpOpen = value;
					this.OnPropertyChanged("PopUpOpen");

					SyncItemPageWithPopUpOpen();
				}
			}
		}

		/// <summary>
		/// Opening goes through SelectItem only while the menu item is not yet Visible. Closing
		/// calls ClosePopupMenu only while it is not yet Hidden, so changes that come from the menu
		/// item do not loop back.
		/// </summary>
		public void SyncItemPageWithPopUpOpen()
		{
			var popUpMenuItem = this.Info as PopUpMenuItem;
			
			if (popUpMenuItem != null)
			{
				if (PopUpOpen)
				{
					if (popUpMenuItem.PopUpState != VisibilityMode.Visible)
					{
						SelectItem();
					}
				}
				else
				{
					if (popUpMenuItem.PopUpState != VisibilityMode.Hidden)
					{
						ClosePopupMenu();
					}
				}
			}
		}

		private string parentCaption = string.Empty;
		public string ParentCaption { 
			get
			{
				return this.parentCaption;
			}
			set
			{
				if (this.parentCaption != value)
				{
					this.parentCaption = value;
					this.OnPropertyChanged("ParentCaption");
				}
			}
		}

		private string pageCaption;
		public string PageCaption
		{ 
			get
			{
				return this.pageCaption;
			}
			set
			{
				if (this.pageCaption != value)
				{
					this.pageCaption = value;
					this.OnPropertyChanged("PageCaption");
				}
			}
		}

		#region IDisposable Implementation

		private TouchStack touchStack;
		/// <summary>
		/// Setting TouchStack to null detaches the MenuChanged handler and can already clear Items
		/// through SyncChildItems. The explicit clear covers the case where that call did nothing.
		/// The finally block makes sure base disposal still runs if clearing throws.
		/// </summary>
		protected override void OnDispose()
		{
			try
			{
				this.TouchStack = null;
				this.Items.DisposeAndClear();
			}
			finally
			{
				base.OnDispose();
			}
		}

		#endregion
	}
}
