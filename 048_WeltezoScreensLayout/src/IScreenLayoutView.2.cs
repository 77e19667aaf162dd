/*
 * Contract for a view that handles layout-change events and reports its current layout node.
 */
#region Using Directives
using System;
#endregion
namespace Weltezo.Screens.Layout
{
	public interface IScreenLayoutView
	{
		void CurrentLayoutChanged(object sender, EventArgs e);
		ScreenLayoutInfoNode CurrentLayoutInfo { get; }
	}
}
