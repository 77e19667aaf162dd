/*
 * Picks a WPF data template for a menu item view model. It tests the item's runtime type against
 * each known view model class in a fixed order. Each class has its own settable template property.
 * When the matching property is null, or no class matches, DefaultTemplate is returned instead.
 */
using System.Windows;
using System.Windows.Controls;
namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemTemplateSelector : DataTemplateSelector
	{
		public DataTemplate MenuItemOnOffViewModelTemplate
		{
			get;
			set;
		}

		public DataTemplate MenuItemToggleViewModelTemplate
		{
			get;
			set;
		}

		public DataTemplate MenuItemLinkViewModelTemplate
		{
			get;
			set;
		}

		public DataTemplate MenuItemTextViewModelTemplate
		{
			get;
			set;
		}

		public DataTemplate MenuItemMenuLinkViewModelTemplate
		{
			get;
			set;
		}

		public DataTemplate MenuItemMenuLinkOptionViewModelTemplate
		{
			get;
			set;
		}

		public DataTemplate MenuItemGroupViewModelTemplate
		{
			get;
			set;
		}

		public DataTemplate MenuItemChangePageViewModelTemplate
		{
			get;
			set;
		}

		public DataTemplate DefaultTemplate
		{
			get;
			set;
		}

		/// <summary>
		/// The is tests also match derived types, so order decides the result. If a type derived
		/// from two listed classes, the earlier check would pick the template. A null item fails
		/// every test and gets DefaultTemplate.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is MenuItemToggleViewModel)
			{
				if (MenuItemToggleViewModelTemplate == null)
				{
					return DefaultTemplate;
				}
				return MenuItemToggleViewModelTemplate;
			}
			if (item is MenuItemOnOffViewModel)
			{
				if (MenuItemOnOffViewModelTemplate == null)
				{
					return DefaultTemplate;
				}
				return MenuItemOnOffViewModelTemplate;
			}
			if (item is MenuItemLinkViewModel)
			{
				if (MenuItemLinkViewModelTemplate == null)
				{
					return DefaultTemplate;
				}
				return MenuItemLinkViewModelTemplate;
			}
			if (item is MenuItemTextViewModel)
			{
				if (MenuItemTextViewModelTemplate == null)
				{
					return DefaultTemplate;
				}
				return MenuItemTextViewModelTemplate;
			}
			if (item is MenuItemMenuLinkViewModel)
			{
				if (MenuItemMenuLinkViewModelTemplate == null)
				{
					return DefaultTemplate;
				}
				return MenuItemMenuLinkViewModelTemplate;
			}
			if (item is MenuItemMenuLinkOptionViewModel)
			{
				if (MenuItemMenuLinkOptionViewModelTemplate == null)
				{
					return DefaultTemplate;
				}
				return MenuItemMenuLinkOptionViewModelTemplate;
			}
			if (item is MenuItemGroupViewModel)
			{
				if (MenuItemGroupViewModelTemplate == null)
				{
					return DefaultTemplate;
				}
				return MenuItemGroupViewModelTemplate;
			}
			if (item is MenuItemChangePageViewModel)
			{
				if (MenuItemChangePageViewModelTemplate == null)
				{
					return DefaultTemplate;
				}
				return MenuItemChangePageViewModelTemplate;
			}
			// Reached for null items and for any other type, including a plain MenuItemViewModel.
			return DefaultTemplate;
		}
	}
}
