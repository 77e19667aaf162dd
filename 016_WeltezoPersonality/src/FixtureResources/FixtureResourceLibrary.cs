using System;
using System.ComponentModel;
using System.Linq;

namespace Weltezo.Personality.FixtureResources
{
    /// <summary>
    /// The resources of a personality (or of the personality library), found by id.
    /// </summary>
    [Serializable]
    public class FixtureResourceLibrary<T> : BindingList<T> where T : FixtureResourceItem
    {
        /// <summary>
        /// Returns null for an empty id or one that no item has.
        /// </summary>
        public T GetResource(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return this.FirstOrDefault(item => item.Id == id);
        }
    }
}
