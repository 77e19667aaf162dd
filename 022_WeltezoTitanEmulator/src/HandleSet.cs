/*
 * Tracks the handles of one section, keyed by where each handle sits rather than by the handle
 * object, so at most one handle occupies a location. Load fills the set from XML without raising
 * notifications. TryClaimHandle adds a handle only to a free location and then reports the claim
 * through EventDelegate. Page choices for each handle group are kept in a separate map.
 */
#region >>> UsingDirectives

using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;

#endregion

namespace Weltezo.TitanEmulator
{
    class HandleSet
    {

        #region >>> Fields

        HashSet<AcwHandle> handles = new HashSet<AcwHandle>(new HandleLocationComparer());
        private Dictionary<string, int> HandlePages = new Dictionary<string, int>();


        #endregion

        #region >>> Properties

        public IHandlesNotifications EventDelegate { get; set; }
        public string SectionId { get; set; }
        public string Legend { get; set; }

        #endregion

        #region >>> Methods

        internal bool TryClaimHandle(AcwHandle handle, AcwClientId clientId)
        {
            // Fails for any handle at an occupied location, even a different handle object.
            // EventDelegate must be set before a claim succeeds, since it is called without a
            // check.
            if (handles.Contains(handle))
            {
                return false;
            }
            handles.Add(handle);
            EventDelegate.OnHandleClaimed(handle, SectionId, clientId);
            return true;
        }

        class HandleLocationComparer : IEqualityComparer<AcwHandle>
        {
            public bool Equals(AcwHandle x, AcwHandle y)
            {
                return x.HandleLocation.Equals(y.HandleLocation);
            }

            public int GetHashCode(AcwHandle obj)
            {
                return obj.HandleLocation.GetHashCode();
            }
        }

        public List<AcwHandle> AllHandles
        {
            get
            {
                // Returns a new list each time, so callers cannot change the set through it.
                return handles.ToList();
            }
        }

        internal void ChangePage(string group, int index, AcwClientId clientId)
        {
            HandlePages[group] = index;
        }

        internal void Load(XPathNavigator sectionNode)
        {
            foreach (XPathNavigator handleNode in sectionNode.Select("handle"))
            {
                var handleInfoNode = handleNode.Clone();
                // Works on a clone so that moving into the first child leaves the Select iteration
                // over sectionNode untouched. A second handle at a location already in use is
                // dropped by the set.
                handleInfoNode.MoveToFirstChild();
                AcwHandle handle = new AcwHandle(handleInfoNode);

                handles.Add(handle);
            }
        }

        #endregion


    }
}
