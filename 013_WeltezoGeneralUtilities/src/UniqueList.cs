using System.Collections.Generic;

namespace Weltezo.General.Utilities
{
    /// <summary>
    /// A list that holds each item once: adding an item it already holds leaves it unchanged.
    /// </summary>
    public class UniqueList<T> : List<T>
    {
        public UniqueList()
        {
        }

        public UniqueList(IEnumerable<T> items)
        {
            AddRange(items);
        }

        /// <summary>
        /// Adds the item unless the list holds it; true when it was added.
        /// </summary>
        public new bool Add(T item)
        {
            if (Contains(item))
                return false;
            base.Add(item);
            return true;
        }

        public UniqueList<T> Clone()
        {
            return new UniqueList<T>(this);
        }

        public new void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                Add(item);
        }
    }
}
