/*
 * Shows a linked menu item as two caption strings that are rebuilt from Info each time the base
 * reports an info update. Both setters raise PropertyChanged only when the text really changes, so
 * bindings refresh once per change.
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
	public class MenuItemLinkViewModel : MenuItemViewModel
	{		
		public const string TypeIdName = "MenuItemLinkViewModel";
		public override string GetTypeId()
		{
			return TypeIdName;
		}

		public MenuItemLinkViewModel(string menustackId)
			: base(menustackId)
		{}

		protected override void OnInfoUpdated()
		{
			base.OnInfoUpdated();
			if (Info != null)
			{
				if (Info.Caption != null)
				{
					// Touch items drop every "=" from the parent text, so "Mode=" is shown as
					// "Mode".
					ParentCaption = IsTouchItem ? Info.Caption.CaptionParentText.Replace("=", "") : Info.Caption.CaptionParentText;
					PageCaption = Info.Caption.CaptionNoParentText; 
				}
				else
				{
					// With no caption, or no Info below, both captions are reset to empty so
					// earlier text is not left on screen.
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

		/// <summary>
		/// Starts as null, unlike parentCaption, until the first info update sets it.
		/// </summary>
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
	}
}
