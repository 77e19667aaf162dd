/*
 * Models a two-state switch item. Its State comes from a boolean bound property, read either from
 * the item itself when ToggleProperty is set or from the current page's toggle property. Mixed
 * values give a null State. Every real change to State runs SyncPropertyValueWithState, which
 * rereads the model value and selects the item only when the two disagree, so a refresh coming
 * from the model does not send the change back. The item also shows its position among the toggle
 * pages as "n/m".
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Windows;

using Weltezo.Acw.Titan;
using Weltezo.General.IconLibrary;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;

namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemOnOffViewModel : MenuItemViewModel
	{		
		public const string TypeIdName = "MenuItemOnOffViewModel";
		public override string GetTypeId()
		{
			return TypeIdName;
		}

		public MenuItemOnOffViewModel(string menustackId)
			: base(menustackId)
		{}

		protected override void OnInfoUpdated()
		{
			base.OnInfoUpdated();
			if (Info != null)
			{
				var toggleItem = Info.ToggleMenuItem;
				if (toggleItem != null)
				{
					var itemPages = toggleItem.PageOrder;
					// The current page at index 1 of 3 pages gives "2/3". A page that is not in
					// PageOrder gives "0/3".
					OptionIndexDisplay = string.Format("{0}/{1}", (itemPages.IndexOf(toggleItem.Page) + 1), itemPages.Count);
				}

				if (MixedValues)
				{
					// Null means an undecided switch. SyncPropertyValueWithState skips selection
					// when State has no value.
					State = null;
				}
				else if (Info.ToggleProperty)
				{
					// The bound property is cast straight to bool, so it has to hold a boolean.
					State = (bool)Info.GetProperty(Info.OptionBoundPropertyName).Value;
				}
				else
				{
					// Only a toggle page whose Id matches the current Info.Page and whose bound
					// value is a bool counts. If none matches, State keeps its previous value.
					foreach(var pageName in Info.Pages)
					{
						var page = Info.GetPage(pageName);
						ActionParameter param;
						if (page != null && page.ToggleProperty && page.Id == Info.Page && Info.TryGetProperty(page.OptionBoundPropertyName.PropertyId, out param) && param != null && param.Value != null && param.Value is bool)
						{
							State = (bool)param.Value;
							break;
						}
					}
				}

				if (Info.Caption != null)
				{
					ParentCaption = IsTouchItem ? Info.Caption.CaptionParentText.Replace("=", "") : Info.Caption.CaptionParentText;
					PageCaption = Info.Caption.CaptionNoParentText; 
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
				OptionIndexDisplay = string.Empty;
				// With no Info, the write-back triggered by this reset returns at once.
				State = false;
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

		private bool? state = false;
		public bool? State
		{
			get { return this.state; }
			set
			{
				if (this.state != value)
				{
					this.state = value;
					this.OnPropertyChanged("State");
					SyncPropertyValueWithState();
				}
			}
		}

		/// <summary>
		/// The model value is rebuilt with the same two lookups as OnInfoUpdated. If it differs
		/// from a set State, the item is asked to select itself for this menu stack. For example,
		/// State true against a stored false triggers SelectItem, and equal values trigger nothing.
		/// </summary>
		public void SyncPropertyValueWithState()
		{
			if (Info != null)
			{
				var toggleState = false;

				if (Info.ToggleProperty)
				{
					toggleState = (bool)Info.GetProperty(Info.OptionBoundPropertyName).Value;
				}
				else
				{
					foreach(var pageName in Info.Pages)
					{
						var page = Info.GetPage(pageName);
						ActionParameter param;
						if (page != null && page.ToggleProperty && page.Id == Info.Page && Info.TryGetProperty(page.OptionBoundPropertyName.PropertyId, out param) && param != null && param.Value != null && param.Value is bool)
						{
							toggleState = (bool)param.Value;
							break;
						}
					}
				}

				if (State.HasValue)
				{
					if (toggleState != State.Value)
					{
						Info.SelectItem(MenuStackId);
					}
				}
			}
		}

		private string optionIndexDisplay;
		/// <summary>
		/// This overrides the base display text so that OnInfoUpdated can write the "n/m" position
		/// into it.
		/// </summary>
		public override string OptionIndexDisplay
		{
			get
			{
				return this.optionIndexDisplay;
			}
			set
			{
				if (this.optionIndexDisplay != value)
				{
					this.optionIndexDisplay = value;
					this.OnPropertyChanged("OptionIndexDisplay");
				}
			}
		}
	}
}
