/*
 * Makes LinkValue observable by the menu system: handlers added or removed through
 * IChangeNotify.ValueChanged go to the inherited ValueChanged event.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
	/// <summary>
	/// Observable version of LinkValue
	/// </summary>
	public class ObservableLinkValue : LinkValue, IChangeNotify
	{
		public ObservableLinkValue()
		{
		}

		public ObservableLinkValue(AcwLinkOffsetType valueType, float offset) 
			: base(valueType, offset)
		{
		}

		/// <summary>
		/// Takes the type, offset and Disabled flag from source; a null source throws.
		/// </summary>
		public ObservableLinkValue(LinkValue source)
			: base(source.ValueType, source.Offset)
		{
			Disabled = source.Disabled;
		}

		 event EventHandler IChangeNotify.ValueChanged
		{
			add
			{
				ValueChanged += value;
			}
			remove
			{
				ValueChanged -= value;
			}
		}
	}
}
