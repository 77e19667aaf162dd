/*
 * Turns a ScreenLayoutColumn into a WPF grid column: percent sizes become star weights, absolute
 * sizes fixed widths, and auto size Auto.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Layout.Wpf
{
	public class ColumnStyleWrapper : ColumnDefinition
	{
		public ColumnStyleWrapper(ScreenLayoutColumn columnStyle)
		{
			switch(columnStyle.SizeMode)
			{
				case SizeType.Percent:
					// Percent 25 and 75 become star weights 0.25 and 0.75, so the columns split in
					// a 1:3 ratio.
					Width = new GridLength(columnStyle.Size / 100.0f, GridUnitType.Star);
					break;
				case SizeType.Absolute:
					Width = new GridLength(columnStyle.Size);
					break;
				case SizeType.AutoSize:
					Width = GridLength.Auto;
					break;
			}
		}
	}
}
