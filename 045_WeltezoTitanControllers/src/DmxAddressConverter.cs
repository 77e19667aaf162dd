/*
 * Shows a DMX assignment as its one-based address alone, or as "Parked" when the universe or
 * address is negative. Edited text is applied to the ObservableDmxAssignment held by the parent
 * property: "universe.address" sets both, "universe." sets only the universe, and a plain number
 * sets only the address. Numbers are one-based in text and zero-based in the assignment, and the
 * object is changed in place and returned.
 */
using System;
using System.Text.RegularExpressions;
using Weltezo.Acw;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class DmxAddressConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        /// <summary>
        /// Group 1 holds the digits before the first dot, and group 2 holds everything after it,
        /// which may be empty.
        /// </summary>
        private Regex UniversePattern = new Regex(@"^(\d+)\.(.*)", RegexOptions.Compiled);

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            DmxAssignment address = (DmxAssignment)value;
            if (address.Universe < 0 || address.Address < 0)
            {
                return "Parked";
            }
            else
            {
                return string.Format("{0}", (address.Address + 1));
            }
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            ObservableDmxAssignment target = (ObservableDmxAssignment)targetParameter.Parent.Value;
            if (!string.IsNullOrEmpty((string)value))
            {
                var match = UniversePattern.Match((string)value);
                if (match.Success)
                {
                    int dmxUniverse = 1;
                    int dmxAddress = 0;
                    // Text after the dot that is not a plain integer, e.g. "2.x", leaves the
                    // assignment unchanged.
                    if (int.TryParse(match.Groups[1].Value, out dmxUniverse)
                        && (string.IsNullOrEmpty(match.Groups[2].Value) || int.TryParse(match.Groups[2].Value, out dmxAddress)))
                    {
                        // Example: "2.10" sets Universe 1 and Address 9.
                        target.Universe = dmxUniverse - 1;
                        if (!string.IsNullOrEmpty(match.Groups[2].Value))
                        {
                            target.Address = dmxAddress - 1;
                        }
                        else
                        {
                            // With nothing after the dot, as in "2.", only the universe changes
                            // and the text input is cleared.
                            targetParameter.RequestClearTextInput();
                        }
                    }
                }
                else
                {
                    int address;
                    if (int.TryParse((string)value, out address))
                    {
                        target.Address = address - 1;
                    }
                }
            }
            return targetParameter.Parent.Value;
        }
    }
}
