/*
 * Models one option inside a pop-up menu link and keeps a reference to the view model of the item
 * that owns the pop-up. On each info update it fills its captions from the page named by Info.Page
 * and can turn off its highlight when the owner's property holds mixed values. After the option is
 * selected, it reads the owner's MoveAfter settings to decide whether to close the pop-up and end
 * the edit.
 */
using System;
using System.Dynamic;
using System.Windows;
using Weltezo.General.Utilities;

using Weltezo.General.WpfControlLibrary;
using Weltezo.General.IconLibrary;
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemMenuLinkOptionViewModel : MenuItemViewModel
	{		
		public const string TypeIdName = "MenuItemMenuLinkOptionViewModel";
		public override string GetTypeId()
		{
			return TypeIdName;
		}

		/// <summary>
		/// OnInfoUpdated and PostMenuItemSelected both read Parent.Info, so the parent given here
		/// has to be non-null.
		/// </summary>
		public MenuItemMenuLinkOptionViewModel(MenuItemViewModel parent, string stackId)
			: base(stackId)
		{
			this.Parent = parent;
		}

		protected override void OnInfoUpdated()
		{
			base.OnInfoUpdated();
			if (Info != null)
			{
				if (Info.Caption != null)
				{
					// The parent text comes from the caption of the current page, not from
					// Info.Caption; if that page is not found, the parent text is empty.
					var page = Info.GetPage(Info.Page);
					var parentText = page != null ? page.PageCaption.CaptionParentText : string.Empty;
					ParentCaption = IsTouchItem ? parentText.Replace("=", "") : parentText;
					PageCaption = Info.Caption.CaptionNoParentText;

					// The highlight is only ever switched off here, never back on, when the
					// owner's property has mixed values and is set to hide the highlight.
					var property = Parent.Info.ContextProperty as MenuProperty;
					if (property != null && property.MixedValues && property.MixedValuesHidesMenuItemHighlight)
					{
						this.MenuHighlight = false;
					}
				}
				else
				{
					ParentCaption = string.Empty;
					PageCaption = string.Empty;
				}
			}
			else
			{
				ParentCaption = string.Empty;
				PageCaption = string.Empty;
			}
		}

		private MenuItemViewModel parent;
		public virtual MenuItemViewModel Parent 
		{
			get 
			{
				return this.parent;
			}
			set
			{
				this.parent = value;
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

		protected override void PostMenuItemSelected()
		{
			// Setting PopUpOpen to false on the owner also runs its SyncItemPageWithPopUpOpen,
			// which hides the pop-up menu item if it is still shown.
			var parentMenuItemModel = Parent as MenuItemMenuLinkViewModel;
			var parentMenuItem = Parent.Info as PopUpMenuItem;
			if (parentMenuItem != null)
			{
				// The item's MoveAfter is checked before the page's. Either one closes the pop-up
				// and ends the edit. hold keeps the pop-up open for more choices.
				if(parentMenuItem.MoveAfter != null && parentMenuItem.MoveAfter != MenuMove.hold)
				{
					parentMenuItemModel.PopUpOpen = false;
					parentMenuItem.BeginFireEvent("MenuItemModels.FinishEditMenuProperty");
				}
				else if (parentMenuItem.CurrentPage.MoveAfter != null && parentMenuItem.CurrentPage.MoveAfter != MenuMove.hold)
				{
					parentMenuItemModel.PopUpOpen = false;
					parentMenuItem.BeginFireEvent("MenuItemModels.FinishEditMenuProperty");
				}
			}
		}
	}
}
