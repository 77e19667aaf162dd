/*
 * Contract for a screen view identified by group and index, carrying keyed control factories and a
 * menu stack, with Show and Dispose.
 */
#region Using Directives
using System.Collections.Generic;




using Weltezo.Menus;
#endregion
namespace Weltezo.Screens.Layout
{
	public interface IScreenView
	{
		string ScreenGroup { get; }
		int ScreenIndex { get; }
		Dictionary<string,ScreenControlFactory> ControlFactory { get; set;}
		MenuStack MenuStack { get; set; }

		void Show();
		void Dispose();

	}
}
