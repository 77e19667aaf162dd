/*
 * Supplies group names for a collection view: WindowGrouping turns a menu item into the overlay
 * group of the window it links to. WindowGroupingSort then orders those groups by their Name,
 * which it reads by reflection.
 */
namespace Weltezo.Screens.Touch.Controls
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Windows.Data;

	using Weltezo.General.Utilities;
	using Weltezo.Menus;
	using Weltezo.Screens.Layout.Stack;
    using Weltezo.Screens.Layout.Wpf;

	/// <summary>
	/// Value converter to convert a WindowList into grouping parts
	/// </summary>
    public class WindowGrouping : IValueConverter
    {

		/// <summary>
		/// Constructor
		/// </summary>
        public WindowGrouping(MenuManager menuSystem, bool grouping = true)
        {
            this.MenuSystem = menuSystem;
            this.Grouping = grouping;
        }
        #region Properties
        public MenuManager MenuSystem { get; set; }
        public bool Grouping { get; }
        #endregion

        #region "Convert"
        // ONEWAY CONVERTER
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // When grouping is off, every item gets an empty name, so all items land in one group.
            if (!Grouping)
            {
                return string.Empty;
            }

            MenuItemViewModel menu = value as MenuItemViewModel;
            
			if (menu != null)
			{
				MenuItem item = menu.Info;

                if (item != null)
                {
                    // Only the first child link is used to find the window in the MenuSystem
                    // library.
                    string windowID = item.ChildMenuLinks[0].MenuId;

                    LayoutWindow window = this.MenuSystem.Library[windowID] as LayoutWindow;
                    if (window != null)
                    {
                        return StringEnum.GetDescription(window.OverlayGroup);
                    }
                }
			}

			// Values that are not menu items, menu items with no Info, and ids that do not resolve
			// to a LayoutWindow all fall into the "Other" group.
			return "Other";
        }
		#endregion


		#region Conversion back not really applicable in this case but part of the interface...
		/// <summary>
		/// This converter only works one way; converting back always throws.
		/// </summary>
		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		#endregion
	}

	internal class WindowGroupingSort : IComparer
	{
		/// <summary>
		/// Compares the string Name property of both objects; if either is null, has no Name
		/// property, or its Name is not a string, the exception is caught and 0 is returned, so the
		/// two count as equal. For example, "Audio" sorts before "Other".
		/// </summary>
		public int Compare(object x, object y)
		{
			try
			{
				object xObj = x.GetType().GetProperty("Name").GetValue(x);
				object yObj = y.GetType().GetProperty("Name").GetValue(y);

				return string.Compare((string)xObj, (string)yObj);
			}
			catch (Exception)
			{
                return 0;
			}
		}
	}
}
