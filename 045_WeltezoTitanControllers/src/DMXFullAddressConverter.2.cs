/*
 * Converts a DMX assignment to and from the "universe.address" text shown in a menu. The text uses
 * one-based numbers and the assignment uses zero-based ones. A negative universe or address shows
 * as "Parked", and empty or "Parked" text converts back to a parked assignment.
 */
using System;
using System.Linq;
using Weltezo.Menus.Converters;
using System.Text.RegularExpressions;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
	public class DmxFullAddressConverter : MenuPropertyConverter
	{
		#region Property regex

		/// <summary>
		/// Universe digits match lazily, so "17" puts every digit in address, "2.10" splits at the
		/// dot, and "3." gives a universe only.
		/// </summary>
		readonly Regex stringMatcher = new Regex(@"^(?<universe>[0-9]*?)\.?(?<address>[0-9]*)$",
			RegexOptions.Compiled | RegexOptions.CultureInvariant);

		#endregion
	
		#region Public methods

		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			#region get property string

			var assignment = (Weltezo.Acw.Titan.DmxAssignment)value;
			if (assignment.Universe < 0 || assignment.Address < 0)
				return "Parked";
			// Universe 0 and address 9 give "1.10".
			return string.Format("{0}.{1}", 
					assignment.Universe + 1, 
					assignment.Address + 1);

			#endregion
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			#region create assignment from property string

			var assignment = (ObservableDmxAssignment)targetParameter.Parent.Value;

			if ((string.IsNullOrEmpty(value as string)) ||
				(Object.Equals(value, "Parked")))
			{
				assignment = new ObservableDmxAssignment(Weltezo.Acw.Titan.DmxAssignment.Parked.AbsoluteAddress());
			}
			else
			{
				// Text that fails the pattern, such as "a.5", returns the parent's current
				// assignment unchanged.
				var match = stringMatcher.Match((string)value);
				if (match.Success)
				{
					// Parts missing from the text come from the parent's default value when it is
					// a DmxAssignment, otherwise from the current assignment.
					int universe = assignment.Universe;
					int adr = assignment.Address;
					var oldValue = targetParameter.Parent.DefaultValue as Weltezo.Acw.Titan.DmxAssignment;
					if (oldValue != null)
					{
						universe = oldValue.Universe;
						adr = oldValue.Address;
					}
					int num;
					// For "3." the universe becomes 2 and the address is kept; for "2.10" the
					// universe becomes 1 and the address 9.
					if (Int32.TryParse(match.Groups["universe"].Value, out num))
						universe = num - 1;
					if (Int32.TryParse(match.Groups["address"].Value, out num))
						adr = num - 1;

					assignment = new ObservableDmxAssignment(0);
					assignment.Universe = universe;
					assignment.Address = adr;
				}
			}

			return assignment;
			#endregion
		}
			
		#endregion
	}
}
