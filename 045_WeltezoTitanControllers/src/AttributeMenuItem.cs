using System.Collections.Generic;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// A subclass of the general menu item which can handle attributes
	/// </summary>
	public class AttributeMenuItem : MenuItem
	{
		/// <summary>
		/// List of attributes associated with this menuitem
		/// </summary>
		public List<IFixtureAttribute> Attributes { get; } = new List<IFixtureAttribute>();
	}
}
