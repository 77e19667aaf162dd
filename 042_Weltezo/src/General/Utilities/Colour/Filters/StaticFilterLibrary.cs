using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Weltezo.General.Utilities.Colour.Filters
{
    /// <summary>
    /// Base class for compiled Filter libraries. Fine for static lists of filters, but just adds confusion if you're
    /// defining instanced classes for the looks of it.
    /// Offers all the guff you need to implement a statically compiled library.
    /// </summary>
    internal abstract class StaticFilterLibrary<TChild> : IFilterLibrary
    {
        /// <inheritdoc/>
        public int UserId { get; }

        /// <inheritdoc/>
        public string Name { get; }

        /// <inheritdoc/>
        public bool ReadOnly { get; }

        protected static IEnumerable<Filter> allFilters;
        /// <summary>
        /// This runs once for each closed TChild type, so every derived library keeps its own
        /// allFilters.
        /// </summary>
        static StaticFilterLibrary()
        {
            // Only public static fields declared exactly as Filter are collected. Reflection does
            // not promise any field order.
            allFilters = (from f in typeof(TChild).GetFields(BindingFlags.Static | BindingFlags.Public)
                where f.FieldType == typeof(Filter)
                select (Filter)f.GetValue(null)).ToList();
        }

        /// <summary>
        /// Return a collection of all filters, not just ones existing in a particular library.
        /// </summary>
        public static IEnumerable<Filter> All { get { return allFilters; } }

        protected StaticFilterLibrary(int userId, string name)
        {
            UserId = userId;
            Name = name;
            // Libraries built this way are always read-only.
            ReadOnly = true;
        }

        /// <inheritdoc/>
        public IEnumerable<Filter> Contents { get { return allFilters; } }
    }
}
