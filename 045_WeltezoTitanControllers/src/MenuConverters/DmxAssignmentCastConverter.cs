/*
 * Parses menu input into a DmxAssignment, reading the user's one-based numbers and storing them
 * zero-based. Text of the form universe.address sets the universe and, if present, the address,
 * and a bare number becomes an address through the DmxAssignment(int) constructor. Text that fits
 * neither form yields DmxAssignment.Zero.
 */
using System;
using System.Text.RegularExpressions;
using Weltezo.Acw;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class DmxAssignmentCastConverter : MenuPropertyConverter<DmxAssignment>
    {
        /// <summary>
        /// Group 1 holds the leading digits before the first dot, and group 2 holds everything
        /// after it, which may be empty.
        /// </summary>
        private Regex UniversePattern = new Regex(@"^(\d+)\.(.*)", RegexOptions.Compiled);

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is DmxAssignment) return value;

            string valStr = value.ToString();

            DmxAssignment newAssignment = DmxAssignment.Zero;
            var match = UniversePattern.Match(valStr);

            // Example: "3.17" gives Universe 2 and Address 16, while "3." sets only the universe.
            // Int32.Parse throws if the text after the dot is not a whole number.
            if (match.Success) {
                Int32 universe = 1;
                if (Int32.TryParse(match.Groups[1].Value, out universe)) {
                    newAssignment.Universe = universe - 1;
                    if (!String.IsNullOrEmpty(match.Groups[2].Value)) {
                        newAssignment.Address = Int32.Parse(match.Groups[2].Value) - 1;
                    }
                }
            }
            else {
                // Example: "17" gives new DmxAssignment(16). Non-numeric text keeps
                // DmxAssignment.Zero.
                Int32 addr;
                if (Int32.TryParse(valStr, out addr)) {
                    newAssignment = new DmxAssignment(addr - 1);
                }
            }

            return newAssignment;
        }
    }
}
