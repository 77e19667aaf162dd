/*
 * Base view model that mirrors one MenuItem for a WPF menu button and raises change notifications
 * for each displayed property. SyncData copies layout settings from the owning menu model, then
 * sets Info. The Info setter moves the PageChanged and ItemRePaint subscriptions to the new item
 * and calls OnInfoUpdated. Derived view models override OnInfoUpdated to add their own state after
 * the base refresh. The base refresh recomputes caption, alignment, icon, description, enabled
 * state, highlight and display-style flags. Selection goes through a static queue shared by all
 * instances, and disposal clears Info so the event handlers are detached.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Menus.TextInput;

namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemViewModel : ViewModelBase, IMenuItemViewModel
	{
		/// <summary>
		/// Keeps only the horizontal part of the nine caption positions. For example, BottomRight
		/// gives Right and MiddleLeft gives Left; any other value falls back to Center.
		/// </summary>
		public static TextAlignment ConvertAlign(CaptionContentAlignment captionContentAlignment)
		{
			switch (captionContentAlignment)
			{
			case CaptionContentAlignment.TopLeft:
			case CaptionContentAlignment.MiddleLeft:
			case CaptionContentAlignment.BottomLeft:
				return TextAlignment.Left;
			case CaptionContentAlignment.TopCenter:
			case CaptionContentAlignment.MiddleCenter:
			case CaptionContentAlignment.BottomCenter:
				return TextAlignment.Center;
			case CaptionContentAlignment.TopRight:
			case CaptionContentAlignment.MiddleRight:
			case CaptionContentAlignment.BottomRight:
				return TextAlignment.Right;
			default:
				return TextAlignment.Center;
			}
		}

		/// <summary>
		/// Values not listed fall back to Center, the same as Center itself.
		/// </summary>
		public static HorizontalAlignment ConvertAlign(MenuIconHorizontalAlignment menuIconHorizontalAlignment)
		{
			switch (menuIconHorizontalAlignment)
			{
			case MenuIconHorizontalAlignment.Left:
				return HorizontalAlignment.Left;
			case MenuIconHorizontalAlignment.Right:
				return HorizontalAlignment.Right;
			case MenuIconHorizontalAlignment.Center:
			default:
				return HorizontalAlignment.Center;
			}
		}

		public new const string TypeIdName = "MenuItemViewModel";

		/// <summary>
		/// Passed to MenuItem.SelectItem and to the toggle's edit events to identify the menu
		/// stack.
		/// </summary>
		public string MenuStackId { get; set; }

		private string caption = string.Empty;

		private MenuItem owner;

		private int index;

		private string captionText = string.Empty;

		private TextAlignment captionAlignment;

		private bool mixedValues;

		/// <summary>
		/// Starts enabled and is set back to true whenever Info or its caption is missing.
		/// </summary>
		private bool isEnabled = true;

		private bool highlight;

		private ImageSource image;

		private bool isActionButton;

		private bool isTextEntryVisible;

		private bool isRadioGroup;

		private bool isVacant;

		private bool isNavigation;

		private bool isDefault;

		private BaseTextInputInformation textInputInfo;

		/// <summary>
		/// Stays true until SyncData finds a touch menu model that is not visible.
		/// </summary>
		private bool isParentTouchMenuVisible = true;

		private bool isLabelled;

		/// <summary>
		/// Default height, replaced by the menu model's MenuButtonHeight in SyncData.
		/// </summary>
		private int height = 62;

		private string iconName = string.Empty;

		private HorizontalAlignment iconAlignment;

		private string description = string.Empty;

		private bool descriptionOpen;

		private bool isTouchItem;

		/// <summary>
		/// Static, so every instance of every subclass sends its select and edit actions through
		/// this one queue.
		/// </summary>
		protected static InvokeQueue menuItemSelectQueue = new InvokeQueue();

		public virtual string GetTypeId()
		{
			return TypeIdName;
		}

		public MenuItem Info
		{
			get
			{
				return owner;
			}
			// Reassigning the same item does nothing, so no refresh happens then. Unsubscribing
			// from the old item first stops a replaced item from refreshing this view model.
			protected set
			{
				if (owner != value)
				{
					if (owner != null)
					{
						owner.PageChanged -= parent_PageChanged;
						owner.ItemRePaint -= owner_ItemRePaint;
					}
					owner = value;
					if (owner != null)
					{
						owner.PageChanged += parent_PageChanged;
						owner.ItemRePaint += owner_ItemRePaint;
					}
					// Runs after resubscribing so the refresh sees the new item. It also runs when
					// the new value is null, which resets the display.
					OnInfoUpdated();
				}
			}
		}

		/// <summary>
		/// Any repaint request causes a full refresh; the event arguments are not read.
		/// </summary>
		protected void owner_ItemRePaint(object sender, EventArgs e)
		{
			OnInfoUpdated();
		}

		/// <summary>
		/// A page change also refreshes everything, for example the toggle's "2/5" position text.
		/// </summary>
		protected void parent_PageChanged(object sender, PageChangedEventArgs e)
		{
			OnInfoUpdated();
		}

		public MenuItemViewModel()
		{
		}

		public MenuItemViewModel(string menustackId)
		{
			MenuStackId = menustackId;
		}

		public virtual void SyncData(WindowMenuViewModel menuModel, TouchStack stack, MenuItem info, int index)
		{
			// Only a touch menu model can hide the parent menu; any other model gives true.
			IsParentTouchMenuVisible = ((menuModel is WindowTouchMenuViewModel touchModel) ? (touchModel?.IsVisible ?? true) : true);
			IsLabelled = menuModel.AreMenuButtonsLabelled;
			Height = menuModel.MenuButtonHeight;
			IsTouchItem = menuModel is WindowTouchMenuViewModel;
			Index = index;
			// Info is set last so OnInfoUpdated, including derived overrides, already sees the new
			// IsTouchItem, Height, IsLabelled and Index.
			Info = info;
		}

		protected virtual void OnInfoUpdated()
		{
			if (Info != null)
			{
				MenuProperty menuProperty = null;
				// A null caption resets the text, icon and description fields. Highlight and
				// display style are still computed below.
				if (Info.Caption == null)
				{
					Caption = string.Empty;
					CaptionAlignment = TextAlignment.Center;
					CaptionText = string.Empty;
					TextInputInfo = null;
					IconName = string.Empty;
					IconAlignment = HorizontalAlignment.Left;
					Description = string.Empty;
					DescriptionOpen = false;
					IsEnabled = true;
				}
				else
				{
					// The context property is used only when it is a MenuProperty. Such a button
					// is enabled unless the property is Disabled; without one,
					// Info.ShowMenuItem decides.
					menuProperty = ((PagedActionMenuBase)Info).ContextProperty as MenuProperty;
					IsEnabled = ((menuProperty != null) ? menuProperty.Visible != VisibilityMode.Disabled : Info.ShowMenuItem(false));
					// With mixed values the caption is the parent text. When there is non-parent
					// text, a second line with a star is added, so parent "Volume" with child "50"
					// shows "Volume\n*".
					if (menuProperty != null && menuProperty.MixedValues)
					{
						Caption = Info.Caption.CaptionParentText;
						if (!string.IsNullOrEmpty(Info.Caption.CaptionNoParentText))
						{
							Caption += "\n" + "*";
						}
					}
					else
					{
						// A null CaptionText becomes an empty string.
						Caption = Info.Caption.CaptionText ?? string.Empty;
					}
					CaptionAlignment = ConvertAlign(Info.Caption.TextAlignment);
					CaptionText = Info.Caption.Caption ?? string.Empty;
					TextInputInfo = Info.Caption.TextInputInfo;
					IconName = Info.Icon.Key;
					IconAlignment = ConvertAlign(Info.Icon.Alignment);
					Description = Info.Description;
					// The description is collapsed on every refresh, so a repaint or a new item
					// closes it.
					DescriptionOpen = false;
				}
				// Without a menu property there are no mixed values.
				MixedValues = (menuProperty?.MixedValues ?? false);
				// Follows Info.Highlight unless the property has mixed values and is set to hide
				// the highlight. For example, Highlight, MixedValues and
				// MixedValuesHidesMenuItemHighlight all true give false.
				MenuHighlight = ((menuProperty == null || !MixedValues || !menuProperty.MixedValuesHidesMenuItemHighlight) && Info.Highlight);
				UpdateDisplayStyle();
			}
			else
			{
				// With no item, every display field goes back to its default, and
				// UpdateDisplayStyle marks the button vacant.
				Caption = string.Empty;
				CaptionAlignment = TextAlignment.Center;
				CaptionText = string.Empty;
				MenuHighlight = false;
				UpdateDisplayStyle();
				TextInputInfo = null;
				IconName = string.Empty;
				IconAlignment = HorizontalAlignment.Left;
				Description = string.Empty;
				DescriptionOpen = false;
				IsEnabled = true;
			}
		}

		/// <summary>
		/// Position supplied by SyncData; children of a group always get 0.
		/// </summary>
		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				if (index != value)
				{
					index = value;
					OnPropertyChanged("Index");
				}
			}
		}

		public string Caption
		{
			get
			{
				return caption;
			}
			set
			{
				if (caption != value)
				{
					caption = value;
					OnPropertyChanged("Caption");
				}
			}
		}

		public TextAlignment CaptionAlignment
		{
			get
			{
				return captionAlignment;
			}
			set
			{
				if (captionAlignment != value)
				{
					captionAlignment = value;
					OnPropertyChanged("CaptionAlignment");
				}
			}
		}

		public string CaptionText
		{
			get
			{
				return captionText;
			}
			set
			{
				if (captionText != value)
				{
					captionText = value;
					OnPropertyChanged("CaptionText");
				}
			}
		}

		public bool MixedValues
		{
			get
			{
				return mixedValues;
			}
			set
			{
				if (mixedValues != value)
				{
					mixedValues = value;
					OnPropertyChanged("MixedValues");
				}
			}
		}

		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				if (isEnabled != value)
				{
					isEnabled = value;
					OnPropertyChanged("IsEnabled");
				}
			}
		}

		public bool MenuHighlight
		{
			get
			{
				return highlight;
			}
			set
			{
				if (highlight != value)
				{
					highlight = value;
					OnPropertyChanged("MenuHighlight");
				}
			}
		}

		public ImageSource Image
		{
			get
			{
				return image;
			}
			set
			{
				if (image != value)
				{
					image = value;
					OnPropertyChanged("Image");
				}
			}
		}

		private void UpdateDisplayStyle()
		{
			// Starting from Vacant makes a null Info produce a vacant button.
			DisplayStyles displayStyle = DisplayStyles.Vacant;
			if (Info != null)
			{
				displayStyle = Info.DisplayStyle;
				// Only the Button style is refined further. Other styles pass through unless the
				// bound property is hidden.
				if (displayStyle == DisplayStyles.Button)
				{
					if (((PagedActionMenuBase)Info).ToggleProperty)
					{
						displayStyle = DisplayStyles.RadioGroup;
					}
					// This check comes after the toggle check, so child links win over
					// RadioGroup.
					if (((ActionMenuBase)Info).ChildMenuLinks.Count > 0)
					{
						displayStyle = DisplayStyles.Navigation;
					}
				}
				// A bound option property that is Hidden makes the button vacant whatever
				// its style.
				if (((PagedActionMenuBase)Info).OptionBoundPropertyName != null && Info.TryGetProperty(((PagedActionMenuBase)Info).OptionBoundPropertyName.PropertyId, out ActionParameter boundProperty) && boundProperty is MenuProperty && ((MenuProperty)boundProperty).Visible == VisibilityMode.Hidden)
				{
					displayStyle = DisplayStyles.Vacant;
				}
			}
			// At most one flag is true. Styles not listed here, such as Previous, leave
			// all flags false.
			IsActionButton = (displayStyle == DisplayStyles.ActionButton);
			// Both TextInput and LooksLikeTextInput show the text entry.
			IsTextEntryVisible = (displayStyle == DisplayStyles.TextInput || displayStyle == DisplayStyles.LooksLikeTextInput);
			IsRadioGroup = (displayStyle == DisplayStyles.RadioGroup);
			IsVacant = (displayStyle == DisplayStyles.Vacant);
			IsNavigation = (displayStyle == DisplayStyles.Navigation);
			IsDefault = (displayStyle == DisplayStyles.DefaultAction);
		}

		public bool IsActionButton
		{
			get
			{
				return isActionButton;
			}
			set
			{
				if (isActionButton != value)
				{
					isActionButton = value;
					OnPropertyChanged("IsActionButton");
				}
			}
		}

		public bool IsTextEntryVisible
		{
			get
			{
				return isTextEntryVisible;
			}
			set
			{
				if (isTextEntryVisible != value)
				{
					isTextEntryVisible = value;
					OnPropertyChanged("IsTextEntryVisible");
				}
			}
		}

		public bool IsRadioGroup
		{
			get
			{
				return isRadioGroup;
			}
			set
			{
				if (isRadioGroup != value)
				{
					isRadioGroup = value;
					OnPropertyChanged("IsRadioGroup");
				}
			}
		}

		public bool IsVacant
		{
			get
			{
				return isVacant;
			}
			set
			{
				if (isVacant != value)
				{
					isVacant = value;
					OnPropertyChanged("IsVacant");
				}
			}
		}

		public bool IsNavigation
		{
			get
			{
				return isNavigation;
			}
			set
			{
				if (isNavigation != value)
				{
					isNavigation = value;
					OnPropertyChanged("IsNavigation");
				}
			}
		}

		public bool IsDefault
		{
			get
			{
				return isDefault;
			}
			set
			{
				if (isDefault != value)
				{
					isDefault = value;
					OnPropertyChanged("IsDefault");
				}
			}
		}

		public virtual BaseTextInputInformation TextInputInfo
		{
			get
			{
				return textInputInfo;
			}
			set
			{
				if (textInputInfo != value)
				{
					textInputInfo = value;
					OnPropertyChanged("TextInputInfo");
				}
			}
		}

		public bool IsParentTouchMenuVisible
		{
			get
			{
				return isParentTouchMenuVisible;
			}
			set
			{
				if (isParentTouchMenuVisible != value)
				{
					isParentTouchMenuVisible = value;
					OnPropertyChanged("IsParentTouchMenuVisible");
				}
			}
		}

		public bool IsLabelled
		{
			get
			{
				return isLabelled;
			}
			set
			{
				if (isLabelled != value)
				{
					isLabelled = value;
					OnPropertyChanged("IsLabelled");
				}
			}
		}


		public int Height
		{
			get
			{
				return height;
			}
			set
			{
				if (height != value)
				{
					height = value;
					OnPropertyChanged("Height");
				}
			}
		}

		public string IconName
		{
			get
			{
				return iconName;
			}
			set
			{
				if (iconName != value)
				{
					iconName = value;
					OnPropertyChanged("IconName");
				}
			}
		}

		public HorizontalAlignment IconAlignment
		{
			get
			{
				return iconAlignment;
			}
			set
			{
				if (iconAlignment != value)
				{
					iconAlignment = value;
					OnPropertyChanged("IconAlignment");
				}
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				if (description != value)
				{
					description = value;
					OnPropertyChanged("Description");
				}
			}
		}

		public bool DescriptionOpen
		{
			get
			{
				return descriptionOpen;
			}
			set
			{
				if (descriptionOpen != value)
				{
					descriptionOpen = value;
					OnPropertyChanged("DescriptionOpen");
				}
			}
		}

		/// <summary>
		/// Set in SyncData from the menu model type. The toggle view model uses it to strip '='
		/// from parent captions.
		/// </summary>
		public bool IsTouchItem
		{
			get
			{
				return isTouchItem;
			}
			set
			{
				if (isTouchItem != value)
				{
					isTouchItem = value;
					OnPropertyChanged("IsTouchItem");
				}
			}
		}

		/// <summary>
		/// The base never reports a previous button and ignores assignments.
		/// MenuItemChangePageViewModel overrides both with a stored value.
		/// </summary>
		public virtual bool IsPreviousButton
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		/// <summary>
		/// The base shows no position and ignores assignments. The toggle view model overrides it
		/// with the "current/count" text.
		/// </summary>
		public virtual string OptionIndexDisplay
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}

		public virtual void SelectItem()
		{
			MenuItem info = Info;
			if (info != null)
			{
				// The item is read once and passed to the queue, so a later Info change does not
				// alter which item gets selected.
				menuItemSelectQueue.Invoke(new MenuItemHandler(ProcessSelectItem), info);
			}
		}

		private void ProcessSelectItem(MenuItem menuItem)
		{
			menuItem.SelectItem(MenuStackId);
			PostMenuItemSelected();
		}

		/// <summary>
		/// Runs after the item's own selection inside the queued action. The base does nothing, so
		/// subclasses can add follow-up work here.
		/// </summary>
		protected virtual void PostMenuItemSelected()
		{
		}

		protected override void OnDispose()
		{
			try
			{
				// Clearing Info detaches both event handlers and resets the display before base
				// disposal runs in the finally block.
				Info = null;
			}
			finally
			{
				base.OnDispose();
			}
		}
	}
}
