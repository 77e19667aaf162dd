using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// A HandleGroupUnfoldItem is a source item for the unfolding of a row of any Handle Type (Playbacks/Groups/Macros)
    /// An unfold item in its most simple form is a collection of handles which will be merged with the handle row at the bottom of the console display as and when they are needed
    /// The source of playbacks / groups / macros may come from a variety of locations - one instance is when a Folder-type handle is unfolding. 
    /// </summary>
    public class HandleGroupUnfoldItem
    {
        public event EventHandler Exitting;
        public event EventHandler PageChanged;

        private int id;
        private int pageIndex = -1;
        private int pageStride;
        private int pageCount;
        private List<string> handleGroups = new List<string>();
        private List<Handle> unfoldItems = new List<Handle>();
        private bool active = true;
        private List<Handle> claimedHandles;

        /// <summary>
        /// The unique Identifier for this unfold item. This may be passed into the screen engine as a unique variety. 
        /// </summary>
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// The number of handles to skip through between one page and the next
        /// </summary>
        public int PageStride
        {
            get { return pageStride; }
            set { pageStride = value; }
        }

        private Handle sourceHandle;
        private StateInfo sourceHandleInfo;

        /// <summary>
        /// The Page of this Unfold Item we are currently on. Only negative values down to -PageCount are accepted; each step further below zero moves further into the Unfold.
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                // Only negative values are accepted, and only down to -PageCount. With PageCount
                // 3, -1..-3 are valid, while 0 or -4 are silently ignored and raise no event.
                if((pageIndex != value)&&(value < 0)&&(value >= -PageCount))
                {
                    pageIndex = value;
                    if (PageChanged != null) PageChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The Page of this Unfold Item we are currently on. The value you supply is INVERTED in relation to PageIndex for ease of reading.
        /// This demarks the number of unfold pages we have progressed to.
        /// UnfoldPageIndex = Math.Abs(PageIndex).
        /// </summary>
        public int UnfoldPageIndex
        {
            get
            {
                return Math.Abs(PageIndex);
            }
            set
            {
                // Setting 2 stores -2, so the same range check applies. Positive input maps into
                // the negative range.
                PageIndex = -value;
            }
        }

        /// <summary>
        /// The number of pages which this UnfoldItem extends to, before the handles are given back to their original owner groups. Set to 0 to negate the handle group completely
        /// </summary>
        public int PageCount
        {
            get { return pageCount; }
            set { pageCount = value; }
        }

        /// <summary>
        /// The groups which are owned by this unfold item, and which will lend handles to this unfolding. 
        /// Unless manually changed, this list will be defaulted to all the groups with handles lent, at the time the unfold item is created
        /// The list can be changed safety at any time, with the handles being re-ordered in the unfold dependent on the nature of the change.
        /// The handles taken by this unfold item can ONLY come from the handle groups in this collection. 
        /// </summary>
        public List<string> HandleGroups
        {
            get { return handleGroups; }
            set { handleGroups = value; }
        }

        /// <summary>
        /// List of handles which are lent to this Unfold Item. Will be added to and subtracted from depending on the vicinity of the handle groups.
        /// </summary>
        public List<Handle> UnfoldItems
        {
            get { return unfoldItems; }
        }

        /// <summary>
        /// A collection of the handles which are sitting waiting to register go when pressed on the bottom handle row, on behalf of this unfold.
        /// This collection is used to ensure we are not waiting for those handles any longer, when we exit the unfold.
        /// </summary>
        internal List<Handle> ClaimedHandles
        {
            get { return claimedHandles; }
            set { claimedHandles = value;}
        }

        /// <summary>
        /// If false, no longer manage the refresh process because the instigator object must have been disposed.
        /// </summary>
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Exit and deactivate this unfold item, and cause handles to revert to the Handle Group and unlend the handle. 
        /// </summary>
        public void Exit()
        {
            // Unhooks from the source info before the active check. This happens even on a
            // repeated call that then throws.
            SourceHandleInfo = null;
            if (!Active)
                throw new InvalidOperationException("The unfold item has already exited. You may only exit the unfold once.");

            // Only raises Exitting. Active is not cleared here, so the second-exit guard relies on
            // listeners setting it false.
            if (Exitting != null) Exitting(this, EventArgs.Empty);
        }

        /// <summary>
        /// The handle which kicked off the unfold and contains the data used to refresh it. For example, an outer Folder handle of Playbacks
        /// </summary>
        public virtual Handle SourceHandle
        {
            get { return sourceHandle; }
            set
            {
                // Assigning the same handle again keeps the existing subscription and does not
                // resubscribe.
                if (sourceHandle != value)
                {
                    sourceHandle = value;
                    SourceHandleInfo = sourceHandle != null ? sourceHandle.Info : null;
                }
            }
        }

        protected StateInfo SourceHandleInfo
        {
            get { return sourceHandleInfo; }
            set
            {
                // Detaches from the old info before attaching to the new, so at most one Updated
                // subscription is held at a time.
                if (sourceHandleInfo != value)
                {
                    if (sourceHandleInfo != null)
                    {
                        sourceHandleInfo.Updated -= new EventHandler(Info_Updated);
                    }

                    sourceHandleInfo = value;
                    if (sourceHandleInfo != null)
                    {
                        sourceHandleInfo.Updated += new EventHandler(Info_Updated);
                    }
                }
            }
        }

        private void Info_Updated(object sender, EventArgs e)
        {
            if(SourceHandleInfoUpdated != null) SourceHandleInfoUpdated(this, e);
        }

        /// <summary>
        /// Public delegate field rather than an event, so any assignment replaces all existing
        /// subscribers.
        /// </summary>
        public EventHandler SourceHandleInfoUpdated;

        public HandleGroupUnfoldItem(int id)
        {
            Id = id;
        }

        /// <summary>
        /// If True, handles which are already claimed will not appear at all in the unfolded row of Handles.
        /// </summary>
        public bool HideHeldHandles { get; set; }
    }
}
