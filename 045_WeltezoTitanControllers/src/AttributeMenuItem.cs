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
		/// Starts empty; the setter replaces the whole list, so holders of the old list no longer
		/// see later changes.
		/// </summary>
		private List<IFixtureAttribute> attributes = new List<IFixtureAttribute>();

		public AttributeMenuItem()
		{}

		/// <summary>
		/// List of attributes associated with this menuitem
		/// </summary>
		public List<IFixtureAttribute> Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}
	}
}
