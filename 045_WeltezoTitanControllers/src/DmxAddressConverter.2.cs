using System;
using System.Text.RegularExpressions;
using Core.Logging;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    ///   A class that extends the MenuPropertyConverter for converting DMX Universe Addresses into Strings and vice-versa.
    /// </summary>
    public class DmxAddressConverter : MenuPropertyConverter
    {
        /// <summary>
        ///   Regular expression pattern used to validate universe addresses
        /// </summary>
        private Regex UniversePattern = new Regex(@"^(\d+)\.(.*)", RegexOptions.Compiled);

        /// <summary>
        ///   Converts a DMX Universe Address into a String Value.
        /// </summary>
        /// <param name = "value">An <see cref = "DmxAssignment" /> representing a DMX universe and address.</param>
        /// <param name = "targetParameter"></param>
        /// <param name = "parameter">Not used.</param>
        /// <returns>A <see cref = "String" /> containing a DMX universe address.</returns>
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // The value must be a DmxAssignment; any other type throws InvalidCastException.
            var assignment = ((DmxAssignment)value);
            // If either the universe or the address is negative, the fixture counts as parked.
            if (assignment.Universe < 0 || assignment.Address < 0)
            {
                return "Parked";
            }

            // The address is stored zero-based and shown one-based. For example, a stored 511 is
            // shown as "512".
            return string.Format("{0}", assignment.Address + 1);
        }

        /// <summary>
        ///   Converts a String value of the form "universe.address" or "address" into a DMX assignment.
        /// </summary>
        /// <param name = "value">A <see cref = "String" /> containing a DMX address.</param>
        /// <param name = "targetParameter"></param>
        /// <param name = "parameter">Not used.</param>
        /// <returns>An object representing the object being converted, which has had the specified property modified.</returns>
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            var assignment = ((ObservableDmxAssignment)targetParameter.Parent.Value);

            // Empty input leaves the assignment unchanged.
            if (!string.IsNullOrEmpty((string)value))
            {
                // A match means the text has the form "universe.address". For example, "2.17"
                // stores universe 1 and address 16.
                Match match = UniversePattern.Match((string)value);
                if (match.Success)
                {
                    int univ = 1;
                    // This parse fails only on overflow, since the group already holds only
                    // digits.
                    if (int.TryParse(match.Groups[1].Value, out univ))
                    {
                        if (!string.IsNullOrEmpty(match.Groups[2].Value))
                        {
                            // An address part that is not numeric, such as "2.x", leaves the
                            // assignment unchanged.
                            int address;
                            if (int.TryParse(match.Groups[2].Value, out address))
                            {
                                assignment.Universe = univ - 1;
                                assignment.Address = address - 1;
                            }
                        }
                        else
                        {
                            assignment.Universe = univ - 1;
                            // "2." sets only the universe and then clears the text, so the address
                            // can be typed next.
                            targetParameter.RequestClearTextInput();
                        }
                    }
                }
                else
                {
                    int addr;
                    if (int.TryParse((string)value, out addr))
                    {
                        // Input with no dot changes only the address and keeps the current
                        // universe.
                        assignment.Address = addr - 1;
                    }
                }
            }

            return targetParameter.Parent.Value;
        }
    }
}
