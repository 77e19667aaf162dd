using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace Weltezo.Personality
{
    /// <summary>
    /// Attribute LINQ extension methods
    /// </summary>
    public static class AttributeExtensions
    {
        /// <summary>
        /// Search a set of attributes by name, case insensitive
        /// </summary>
        /// <param name="list">List to search</param>
        /// <param name="name">Name string to search for</param>
        /// <returns>Found attributes</returns>
        public static IEnumerable<Attribute> FindByName(this IEnumerable<Attribute> list, string name)
        {
            // Substring match against both the ID and the name; a null name, ID or attribute name
            // throws.
            name = name.ToLower();
            return 
                from item in list 
                where item.Id.ToLower().Contains(name) || item.Name.ToLower().Contains(name) 
                select item;
        }

        /// <summary>
        /// Search a set of attributes by id string, case sensitive
        /// </summary>
        /// <param name="list">List to search</param>
        /// <param name="id">Id string to search for</param>
        /// <returns>Found attribute or null</returns>
        public static Attribute FindById(this IEnumerable<Attribute> list, string id)
        {
            // Case-sensitive exact match that returns the first hit, so a duplicate ID hides any
            // later entry.
            var retVal = 
                ( from item in list 
                    where item.Id == id 
                    select item).FirstOrDefault();

            return retVal;
        }

        /// <summary>
        /// Attribute exists in set
        /// </summary>
        /// <param name="list">List to search</param>
        /// <param name="id">Id string to search for</param>
        /// <returns>True if exists, otherwise false</returns>
        public static bool Contains(this IEnumerable<Attribute> list, string id)
        {
            return FindById(list, id) != null;
        }

		/// <summary>
		/// Get the next unique function id in this attribute
		/// </summary>
		/// <param name="searchFrom">Id value to start searching from</param>
		/// <returns>Next unique function id</returns>
		public static int GetUniqueFunctionId(this Attribute attribute, int searchFrom = 1)
		{
			return attribute.Functions.GetUniqueId(searchFrom);
		}

		/// <summary>
		/// Get the max DMX value of this attribute
		/// </summary>
		public static int GetMaxDmxValue(this Attribute attribute)
		{
			return attribute.MaxResolution.GetMaxDmxValue();
		}

		/// <summary>
		/// Get the DMX Max Value for this resolution
		/// </summary>
		/// <returns>Max value for the resolution's bit depth as integer</returns>
		public static int GetMaxDmxValue(this ResolutionValues resolution)
		{
			// The resolution value is a byte count, so 1 gives 255 and 2 gives 65535; the shift
			// uses a long so that 4 gives 4294967295 without overflowing, though casting that to
			// int wraps it.
			return (int)((1L << (8 * (int)resolution))-1);
		}
	}
}
