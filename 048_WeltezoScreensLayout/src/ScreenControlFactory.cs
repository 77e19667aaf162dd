/*
 * Abstract factory: each subclass implements NewControl to produce an IScreenControl.
 */
using System.Xml.Schema;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.Debugger;

namespace Weltezo.Screens.Layout
{
	public abstract class ScreenControlFactory
	{
		public abstract IScreenControl NewControl();
	}
}
