/*
 * Makes TimecodeTime observable: IChangeNotify.ValueChanged handlers go to the inherited
 * ValueChanged event.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
	/// <summary>
	/// Observable version of TimecodeTime
	/// </summary>
	public class ObservableTimecodeTime : TimecodeTime, IChangeNotify
	{
		/// <summary>
		/// Builds its values from source through the base constructor.
		/// </summary>
		public ObservableTimecodeTime(TimecodeTime source)
			: base(source)
		{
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
