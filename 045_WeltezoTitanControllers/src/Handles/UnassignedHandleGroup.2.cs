/*
 * Handle group with no pages or slots: handles live in a HashSet guarded by the inherited
 * handleLock, and are added and released by reference rather than by page and index. Page is fixed
 * at 0, every slot reports vacant, and page or index lookups return null. IsAnyUnassignedGroup
 * treats both this group's name and the factory group's name as unassigned.
 */
using System;
using System.Collections.Generic;
using Weltezo.Titan.Interfaces.Titan;

namespace Weltezo.Titan.Controllers.Handles
{
    public class UnassignedHandleGroup : HandleGroup
    {
        #region Constants
        public const string GroupName = "Unassigned";
        #endregion

        public UnassignedHandleGroup(string name) : base(name, 0, 0)
        {
        }

        public override int Page
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public override bool Vacant(int page, int index, bool ignoreHeldHandles, bool ignoreLockedHandles)
        {
            // The unassigned group is always vacant.
            return true;
        }

        /// <summary>
        /// Set semantics mean adding a handle already present does nothing, and releasing one that
        /// is absent is also a no-op.
        /// </summary>
        protected HashSet<Handle> unassignedHandles = new HashSet<Handle>();

        internal override void Add(Handle handle)
        {
            if (handle == null)
            {
                throw new ArgumentException(
                    "The handle is a null reference. Adding an unassigned handle with a null handle reference is not allowed!");
            }
            lock (handleLock)
            {
                unassignedHandles.Add(handle);
            }
        }

        public override void Release(int page, int index)
        {
            // Do nothing, we use release by handle instead.
            return;
        }

        internal override void Release(Handle handle)
        {
            lock (handleLock)
            {
                unassignedHandles.Remove(handle);
            }
        }

        public override Handle Item(int page, int index)
        {
            return null;
        }

        public override Handle Item(int index)
        {
            return null;
        }

        public override List<Handle> AllHandles()
        {
            List<Handle> returnValue;
            lock (handleLock)
            {
                // Copies the set while locked, so callers can enumerate the result while other
                // threads add or release handles.
                returnValue = new List<Handle>(unassignedHandles);
            }
            return returnValue;
        }

        public override IEnumerable<Handle> AllHandlesOnCurrentPage()
        {
            // Only one page.
            return AllHandles();
        }

        public override void Reset()
        {
            base.Reset();

            lock (handleLock)
            {
                unassignedHandles.Clear();
            }
        }

        public override bool StoreOnTitan
        {
            get { return false; }
        }

        public static bool IsAnyUnassignedGroup(string groupName)
        {
            // Example: "FactoryContent" and "Unassigned" both return true; any other name,
            // including null, returns false.
            return groupName == GroupName || groupName == FactoryHandleGroup.GroupName;
        }
    }
}
