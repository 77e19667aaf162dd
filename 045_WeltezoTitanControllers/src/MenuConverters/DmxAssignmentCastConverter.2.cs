/*
 * Parses typed DMX addresses into a DmxAssignment, turning the one-based numbers people type into
 * the zero-based universe and address that are stored. Text of the form "universe.address" sets
 * both, a bare number becomes a single address, and text that fits neither yields
 * DmxAssignment.Zero.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using System.Text.RegularExpressions;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class DmxAssignmentCastConverter : MenuPropertyConverter<DmxAssignment>
    {
        /// <summary>
        /// Group 1 is the digits before the first dot, and group 2 is everything after it, which
        /// may be empty.
        /// </summary>
        private Regex UniversePattern = new Regex(@"^(\d+)\.(.*)", RegexOptions.Multiline);

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is DmxAssignment)
            {
                return value;
            }

            string valueString = value.ToString();
            DmxAssignment address = DmxAssignment.Zero;
            Match match = UniversePattern.Match(valueString);
            if (match.Success)
            {
                int univ = 1;
                if (int.TryParse(match.Groups[1].Value, out univ))
                {
                    // Example: "2.10" gives Universe 1 and Address 9, while "2." sets only
                    // Universe 1 and keeps Zero's address.
                    address.Universe = univ - 1;
                    if(!string.IsNullOrEmpty(match.Groups[2].Value))
                    {
                        // int.Parse throws for a non-numeric tail such as "2.x".
                        address.Address = int.Parse(match.Groups[2].Value) - 1; 
                    }
                }
            }
            else
            {
                int addr;
                if (int.TryParse(valueString, out addr))
                {
                    // A bare "17" becomes DmxAssignment(16).
                    address = new DmxAssignment(addr - 1);
                }
            }

            return address;
        }
    }
}
