/*
 * Extension methods for querying and editing sequences of Function objects. They find a function
 * by name or DMX value, pick a free Id, and read the comma-separated Colour and Update strings.
 * GetUpdateAttributeIds is the parser AddAttributeToUpdate uses to avoid adding an Id twice.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Weltezo.Personality
{
    using System;

    public static class FunctionExtensions
    {
        #region Lookup

        /// <summary>
        /// Exact mode compares Name case-sensitively. Loose mode lower-cases both sides and matches
        /// a substring of Name or DisplayText, so "spot" finds "Gobo Spot"; name must not be null
        /// there.
        /// </summary>
        public static Function ItemByName(this IEnumerable<Function> list, string name, bool looseMatch = false)
        {
            if(looseMatch)
            {
                name = name.ToLower();
                return list.FirstOrDefault(item => item.Name.ToLower().Contains(name) || item.DisplayText.ToLower().Contains(name));
            }

            return list.FirstOrDefault(item => item.Name == name);
        }

        public static Function ItemByDmx(this IEnumerable<Function> list, int dmxValue)
        {
            // The range is inclusive and accepted in either direction. Example: DMXStart 200,
            // DMXEnd 100 matches 150. Overlapping ranges resolve to the first in sequence order.
            return list.FirstOrDefault(item => (dmxValue >= Math.Min(item.DMXStart, item.DMXEnd)) && (dmxValue <= Math.Max(item.DMXStart, item.DMXEnd)));
        }
        #endregion

        /// <summary>
        /// Returns the smallest Id at or above searchFrom (raised to 1 if lower) that no function
        /// uses. Example: Ids 1, 2 and 4 with searchFrom 1 give 3. ToLookup tolerates duplicate
        /// Ids, where a dictionary would throw.
        /// </summary>
        public static int GetUniqueId(this IEnumerable<Function> list, int searchFrom = 1)
        {
            if(searchFrom < 1)
            {
                searchFrom = 1;
            }

            if(list.Any())
            {
                var functionIds = list.ToLookup(f => f.Id);
                while(functionIds.Contains(searchFrom))
                {
                    searchFrom++;
                }
            }
            return searchFrom;
        }

        /// <summary>
        /// Appends updateAttributeId to each function's Update list unless it is already present.
        /// Example: Update "Pan" plus "Tilt" becomes "Pan, Tilt", and adding "Pan" again leaves it
        /// unchanged.
        /// </summary>
        public static void AddAttributeToUpdate(this IEnumerable<Function> list, string updateAttributeId)
        {
            foreach(var function in list)
            {
                if(string.IsNullOrWhiteSpace(function.Update))
                {
                    function.Update = updateAttributeId;
                }
                else if(!function.GetUpdateAttributeIds().Contains(updateAttributeId))
                {
                    function.Update = function.Update + ", " + updateAttributeId;
                }
            }
        }

        /// <summary>
        /// Entries that are not integers from 0 to 255 are skipped silently rather than failing.
        /// </summary>
        private static IEnumerable<byte> GetBytes(string commaSeparated)
        {
            var split = commaSeparated.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach(var item in split)
            {
                byte value;
                if(byte.TryParse(item, out value))
                    yield return value;
            }
        }

        public static Color? GetColor(this Function function)
        {
            if(string.IsNullOrEmpty(function.Colour))
            {
                return null;
            }

            // Exactly three valid bytes are needed, taken as red, green and blue; "255,300,0"
            // yields only two and gives null.
            var bytes = GetBytes(function.Colour).ToArray();
            if(bytes.Length != 3)
            {
                return null;
            }

            return Color.FromArgb(bytes[0], bytes[1], bytes[2]);
        }

        /// <summary>
        /// Splits Update on commas and trims each entry; Update must not be null.
        /// </summary>
        public static IEnumerable<string> GetUpdateAttributeIds(this Function function)
        {
            return function.Update.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());
        }
    }
}
