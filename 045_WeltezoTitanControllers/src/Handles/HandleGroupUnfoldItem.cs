/*
 * Describes one unfold of handles: an id, the groups and handles it lists, paging state, the
 * handles it claimed, and a source handle whose state info it watches. Pages use negative indices
 * from -1 down to -PageCount, and UnfoldPageIndex exposes the positive form. Setting SourceHandle
 * moves the subscription to that handle's Info, so its updates are re-raised as
 * SourceHandleInfoUpdated. Exit drops that subscription and raises Exitting.
 */
using System;
using System.Collections.Generic;
using Weltezo.Branolia.Scheduling;
using Weltezo.Titan.Controllers.Commandlineparser;
using Weltezo.Titan.Controllers.Commandlineparser.CmdItems;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// A way to describe an unfold arrangement of handles;
    /// Unlike an unfolded page, its not up to the controller how the content is displayed;
    /// It just enlists the handles that should be shown. Visual details of how an unfolded 
    /// item is displayed are subject of the SetupHandles controller.
    /// </summary>
    public class HandleGroupUnfoldItem
    {
        /// <summary>
        /// pageIndex starts at -1, which is unfold page 1; pageStride and pageCount are plain
        /// stored values with no checks.
        /// </summary>
        private int id, pageStride, pageCount, pageIndex=-1;
        private List<string> handleGroups = new List<string>();
        private List<Handle> unfoldItems = new List<Handle>();
        public event EventHandler Exitting;
        public event EventHandler PageChanged;
        private bool active=true;
        private List<Handle> claimedHandles;
        private Handle sourceHandle;
        /// <summary>
        /// SourceHandleInfoUpdated is a public delegate field rather than an event, so outside code
        /// can assign it as well as add handlers to it.
        /// </summary>
        public System.EventHandler SourceHandleInfoUpdated;
        private StateInfo sourceHandleInfo;


        public HandleGroupUnfoldItem(int id)
        {
            Id = id;
        }


        /// <summary>
        /// A unique id of this unfold item.
        /// </summary>
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }



        public int PageStride
        {
            get { return this.pageStride; }
            set { this.pageStride = value; }
        }

        public int PageIndex
        {
            get
            {
                return this.pageIndex;
            }
            set
            {
                // Only values from -1 down to -PageCount are accepted; 0, positives and values
                // below -PageCount are ignored silently. With PageCount 3, -2 is stored and raises
                // PageChanged, while -4 or 1 change nothing. With PageCount 0 no value is ever
                // accepted.
                if(this.pageIndex != value && value<0 && value>=-PageCount)
                {
                    this.pageIndex = value;
                    PageChanged.FastInvoke(this,EventArgs.Empty);

                }
            }
        }

        /// <summary>
        /// the unfold page index is a page index as used in the unfold array notation (i.e. 1,2,3...)
        /// </summary>
        public int UnfoldPageIndex
        {
            get
            {
                // Example: PageIndex -2 reads as 2.
                return Math.Abs(PageIndex);
            }
            set
            {
                // Setting 2 stores -2 through PageIndex; values outside 1..PageCount are ignored
                // there.
                PageIndex=-value;
            }
        }

        public int PageCount
        {
            get { return this.pageCount; }
            set { this.pageCount = value; }
        }


        public List<string> HandleGroups
        {
            get { return this.handleGroups; }
            set { this.handleGroups = value; }
        }


        public List<Handle> UnfoldItems
        {
            get { return this.unfoldItems; }
        }

        internal List<Handle> ClaimedHandles
        {
            get { return this.claimedHandles; }
            set { this.claimedHandles = value; }
        }

        public bool Active
        {
            get { return this.active; }
            set
            { this.active = value; }
        }
        public void Exit()
        {
            // The info subscription is dropped before the Active check, so it is cleared even when
            // the call then throws.
            SourceHandleInfo = null;
            // Exit never sets Active to false itself, so the exception only occurs after some
            // listener or caller has cleared Active.
            if(!Active)
            {
                throw new InvalidOperationException("The unfold item has already exited. You may only exit the unfold once.");
            }
            else
            {
                Exitting.FastInvoke(this,EventArgs.Empty);
            }
        }

        public virtual Handle SourceHandle
        {
            get { return this.sourceHandle; }
            set
            {
                if(this.sourceHandle != value)
                {
                    this.sourceHandle = value; 
                    // Routes the new handle's Info, or null, through SourceHandleInfo so the
                    // Updated subscription follows the handle.
                    SourceHandleInfo=(this.sourceHandle!=null)?(this.sourceHandle.Info):null;
                }
            }
        }

        protected Weltezo.Titan.Controllers.Info.StateInfo SourceHandleInfo
        {
            get { return this.sourceHandleInfo; }
            set
            {
                if(this.sourceHandleInfo != value)
                {
                    if(this.sourceHandleInfo != null)
                    {
                        // A fresh delegate for the same method and target removes the earlier
                        // subscription, because delegates compare by target and method.
                        this.sourceHandleInfo.Updated -= new EventHandler(Info_Updated);
                    }
                    this.sourceHandleInfo = value; 
                    if(this.sourceHandleInfo!=null)
                    {
                        this.sourceHandleInfo.Updated += new EventHandler(Info_Updated);
                    }
                }
            }
        }

        private void Info_Updated(object sender, EventArgs e)
        {
            SourceHandleInfoUpdated.FastInvoke(this,e);
        }

        public bool HideHeldHandles
        {
            get; set;
        }
    }
}
