/*
 * Class attribute, one per class and not inherited, holding the name given to its constructor.
 */
using System;

namespace Weltezo.Screens.Layout
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class LayoutControlAttribute : Attribute
	{
		public LayoutControlAttribute(string name)
		{
			this.Name = name;
		}

		public string Name
		{
			get ;
			protected set ;
		}

	}
}
