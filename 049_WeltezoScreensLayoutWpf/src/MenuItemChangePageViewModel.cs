/*
 * Exposes whether the bound menu item has the Previous display style, as a bindable flag.
 * OnInfoUpdated lets the base refresh the shared display fields first, then recomputes the flag
 * from Info.
 */
using Weltezo.Menus;
namespace Weltezo.Screens.Layout.Wpf
{
	public class MenuItemChangePageViewModel : MenuItemViewModel
	{
		public new const string TypeIdName = "MenuItemChangePageViewModel";

		private bool isPreviousButton;

		public override string GetTypeId()
		{
			return TypeIdName;
		}

		public MenuItemChangePageViewModel(string menustackId)
			: base(menustackId)
		{
		}

		protected override void OnInfoUpdated()
		{
			base.OnInfoUpdated();
			if (Info != null)
			{
				// This is true only for the Previous style, and it is false when there is
				// no item.
				IsPreviousButton = (Info.DisplayStyle == DisplayStyles.Previous);
			}
			else
			{
				IsPreviousButton = false;
			}
		}

		public override bool IsPreviousButton
		{
			get
			{
				return isPreviousButton;
			}
			set
			{
				// Equal values are ignored, so repeated refreshes raise no extra change
				// notifications.
				if (isPreviousButton != value)
				{
					isPreviousButton = value;
					OnPropertyChanged("IsPreviousButton");
				}
			}
		}
	}
}
