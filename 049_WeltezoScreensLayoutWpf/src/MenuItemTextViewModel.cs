/*
 * Models a plain text menu item with a parent caption and a page caption. When the item is
 * selected, the current caption page can start a text edit. If text input is enabled, it fires a
 * begin-edit event carrying the underlying MenuProperty and a finish action that selects the item
 * again. If the page binds a property but has text input disabled, it fires the finish-edit event
 * instead.
 */
using System;
using System.Dynamic;
using System.Windows;

using Weltezo.Acw.Titan;
using Weltezo.General.IconLibrary;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;

namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemTextViewModel : MenuItemViewModel
	{		
		public const string TypeIdName = "MenuItemTextViewModel";
		public override string GetTypeId()
		{
			return TypeIdName;
		}

		public MenuItemTextViewModel(string menustackId)
			: base(menustackId)
		{}

		protected override void OnInfoUpdated()
		{
			base.OnInfoUpdated();
			if (Info != null)
			{
				if (Info.Caption != null)
				{
					ParentCaption = IsTouchItem ? Info.Caption.CaptionParentText.Replace("=", "") : Info.Caption.CaptionParentText;
					// Mixed values across the selection are shown as "*".
					PageCaption = MixedValues ? "*" : Info.Caption.CaptionNoParentText; 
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

		private string parentCaption = string.Empty;
		public string ParentCaption
		{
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
			var menuItem = this.Info;
			if (menuItem != null && menuItem.CurrentCaptionPage.PageCaption.TextInputBoundProperty != null)
			{
				ActionParameter prop = this.Info.GetProperty(menuItem.CurrentCaptionPage.PageCaption.TextInputBoundProperty);
				if (menuItem.CurrentCaptionPage.PageCaption.TextInputEnabled)
				{
					// Converted parameters are unwrapped until the underlying parameter is
					// reached. For example, a chain of converted, converted, MenuProperty ends on
					// the MenuProperty.
					while (prop is ConvertedActionParameter)
					{
						prop = ((ConvertedActionParameter)prop).Parent;
					}

					// If the underlying parameter is not a MenuProperty, no edit event is fired.
					MenuProperty menuprop = prop as MenuProperty;
					if (menuprop != null)
					{
						this.Info.BeginFireEvent("MenuItemModels.BeginEditTextMenuProperty",
							new ActionParameter("SourceMenuItemId", this.Info.Id),
							new ActionParameter("MenuStackId", this.MenuStackId),
							new ActionParameter("SourceProperty", menuprop),
							new ActionParameter("FinishAction", new Action(() =>
							{
								// The finish action checks TextInputEnabled again at the moment it
								// runs, because the current page may have changed while editing.
								if (menuItem != null && menuItem.CurrentCaptionPage.PageCaption.TextInputEnabled)
								{
									menuItem.SelectItem(this.MenuStackId);
								}
							})));
					}
				}
				else
				{
					// When the page binds a property but has text input disabled, selecting the
					// item just ends any edit in progress.
					this.Info.BeginFireEvent("MenuItemModels.FinishEditMenuProperty");
				}
			}
		}
	}
}
