/*
 * Builds a fixed filter library from a class's own public static fields. For each TChild, the
 * static constructor runs once, collects every public static field declared exactly as Filter and
 * stores their values in a list. Values assigned to those fields later are not picked up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace Weltezo.General.Utilities.Colour.Filters {
    public abstract class StaticFilterLibrary<TChild> : IFilterLibrary {
        protected static IEnumerable<Filter> allFilters;
        static StaticFilterLibrary() {
            StaticFilterLibrary<TChild>.allFilters = typeof(TChild)
                .GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(Filter))
                .Select(f => (Filter)f.GetValue(null))
                .ToList();
        }
        public static IEnumerable<Filter> All {
            get {
                return StaticFilterLibrary<TChild>.allFilters;
            }
        }
        protected StaticFilterLibrary(int userId, string name) {
            this.UserId = userId;
            this.Name = name;
            this.ReadOnly = true;
        }

        public int UserId {
            get;
        }

        public string Name {
            get;
        }

        public bool ReadOnly {
            get;
        }

        /// <summary>
        /// This and All return the same shared list, so every instance for one TChild has identical
        /// contents whatever its id or name.
        /// </summary>
        public IEnumerable<Filter> Contents {
            get {
                return StaticFilterLibrary<TChild>.allFilters;
            }
        }
    }
}
