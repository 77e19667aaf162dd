/*
 * Shows a DMX assignment as "universe.address" in one-based numbers, or as "Parked", and builds a
 * new ObservableDmxAssignment from edited text. Empty text or "Parked" gives a parked assignment.
 * For any other text, a part left out is taken from the property's default value when that is a
 * DmxAssignment, and otherwise from the current value.
 */
using System;
using System.Text.RegularExpressions;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    public class DmxFullAddressConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        /// <summary>
        /// Both groups may be empty and the dot is optional. Because the universe group is lazy, a
        /// lone number such as "5" falls into the address group, while "3." fills only the
        /// universe.
        /// </summary>
        private Regex stringMatcher = new Regex(@"^(?<universe>[0-9]*?)\.?(?<address>[0-9]*)$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            DmxAssignment address = (DmxAssignment)value;
            if (address.Universe < 0 || address.Address < 0)
            {
                return "Parked";
            }
            else
            {
                // Example: Universe 0 and Address 0 show as "1.1".
                return string.Format("{0}.{1}", (address.Universe + 1), (address.Address + 1));
            }
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            ObservableDmxAssignment target = (ObservableDmxAssignment)targetParameter.Parent.Value;
            if (string.IsNullOrEmpty(value as string) || object.Equals(value, "Parked"))
            {
                target = new ObservableDmxAssignment(DmxAssignment.Parked.AbsoluteAddress());
            }
            else
            {
                var match = stringMatcher.Match((string)value);
                if (match.Success)
                {
                    int universe = target.Universe;
                    int channel = target.Address;
                    if(targetParameter.Parent.DefaultValue is DmxAssignment) {
                        DmxAssignment def = targetParameter.Parent.DefaultValue as DmxAssignment;
                        universe = def.Universe;
                        channel = def.Address;
                    }

                    int tmp;
                    if(int.TryParse(match.Groups["universe"].Value, out tmp)) {
                        universe = tmp-1;
                    }

                    if(int.TryParse(match.Groups["address"].Value, out tmp)) {
                        channel = tmp-1;
                    }

                    // A fresh object is returned, so the assignment already held by the parent
                    // property is not modified by this branch.
                    target = new ObservableDmxAssignment(0);
                    target.Universe = universe;
                    target.Address = channel;
                }
            }

            // Text that does not match, such as text containing letters, returns the current
            // assignment unchanged.
            return target;
        }
    }
}
