/*
 * Declares an event that a view raises with the layout it has just switched to.
 */
using System;

namespace Weltezo.Screens.Layout
{
	public interface IScreenLayoutView
	{
		event EventHandler<LayoutChangedEventArgs> LayoutChanged;
	}

	public class LayoutChangedEventArgs : EventArgs
	{
		public ScreenLayout Layout { get; set;}
	}
}
