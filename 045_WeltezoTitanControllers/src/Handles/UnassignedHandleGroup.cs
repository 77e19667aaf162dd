/*
 * A handle group that keeps its handles in an unordered set instead of at page and index
 * positions. Every position reports vacant, position lookups return null, and the page is pinned
 * to 0. The set is read and changed under handleLock. "*" is added to AllowHandles at
 * construction, and the group's layout is not stored on Titan.
 */
using System;
using System.Collections.Generic;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Handles
{
	/// <summary>
	/// This handle group exists for getting unassigned titan handles in a unified 
	/// fashion via Titan.FindItems
	/// </summary>
	public class UnassignedHandleGroup : HandleGroup
	{
        public const string GroupName = "Unassigned"; 

        protected HashSet<Handle> unassignedHandles=new HashSet<Handle>();

		public UnassignedHandleGroup(string name) : base(name,0,0)
		{
			AllowHandles.Add("*");
		}

        /// <summary>
        /// Should always return 0
        /// </summary>
        public override int Page
        {
            get
            {
                return 0;
            }
            // Assignments are ignored, so Page always reads 0.
            set
            {
            }
        }

        public override bool Vacant(int page, int index, bool ignoreHeldHandles, bool ignoreLockedHandles)
        {
            return true;
        }

		internal override void Add(Handle handle)
		{
            if (handle == null)
            {
                throw new ArgumentException("The handle is a null reference. Adding an unassigned handle with a null handle reference is not allowed!");
            }
            lock (this.handleLock)
            {
                // A handle added twice is stored once, since the store is a HashSet.
                this.unassignedHandles.Add(handle);
            }
		}

		/// <summary>
		/// Release by position does nothing here; handles leave only through Release(Handle) or
		/// Reset.
		/// </summary>
		public override void Release(int page, int index)
		{
		}

	    internal override void Release(Handle handle)
	    {
            lock (this.handleLock)
            {
                unassignedHandles.Remove(handle);
            }
	    }

		public override void HoldHandle(Handle item)
		{
		}

	    public override Handle Item(int page, int index, bool includeHeldHandles)
	    {
	        return null;
	    }

	    public override Handle Item(int index)
		{
			return null;
		}
		
		public override List<Handle> AllHandles()
		{
			lock (handleLock)
			{
				// The copy is made under the lock, so callers get a snapshot that later adds or
				// removals do not affect.
				return new List<Handle>(unassignedHandles);	
			}
		}

        public override IEnumerable<Handle> AllHandlesOnCurrentPage()
        {
            return AllHandles();
        }
		public override void Reset()
		{
            // The base group is reset first, and then the set is cleared under the lock.
            base.Reset();
            lock (this.handleLock)
            {
                unassignedHandles.Clear();
            }
		}

        /// <summary>
        /// The unassigned group shal not store its layout on titan
        /// </summary>
        public override bool StoreOnTitan
        {
          get
          {
            return false;
          }
        }

		/// <summary>
		/// Returns true if group is an unassigned group
		/// </summary>
		public static bool IsAnyUnassignedGroup(string groupName)
		{
			// Besides GroupName, the name "FactoryContent" also counts as unassigned; both
			// comparisons are exact and case-sensitive.
			return (groupName == UnassignedHandleGroup.GroupName) ||
				   (groupName == "FactoryContent");
		}
	}
}
