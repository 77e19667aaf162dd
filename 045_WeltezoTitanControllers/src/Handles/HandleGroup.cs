using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus.Providers;
using Weltezo.Acw.Titan.Handles;
using System.Xml;
using System.Collections.ObjectModel;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using Weltezo.General.Utilities;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Handles
{
    public class HandleGroup : IDisposable, ISaveable
    {
        #region Properties
        /// <summary>
        /// Keyed by page index. Unfolded views add negative keys.
        /// </summary>
        private Dictionary<int, HandleGroupPage> handles = new Dictionary<int, HandleGroupPage>();
        /// <summary>
        /// Keyed by group index, not page, so a held handle occupies that index on every page.
        /// </summary>
        private Dictionary<int, Handle> heldHandles = new Dictionary<int, Handle>();
        protected object handleLock = new object();

        //group may divide into multiple pages, each containing a collection of handles
        private Dictionary<int, HandleGroupPage> Handles
        {
            get { return handles; }
            set { handles = value; }
        }
        #endregion
        protected HandleGroup()
        {
            this.actionProvider = new ActionProvider();
            this.AllowHandles = new HashSet<string>();
            this.DenyHandles = new HashSet<string>();
        }

        public HandleGroup(string name, int pageWidth, int maxPages)
            : this()
        {
            this.name = name;
            this.pageWidth = pageWidth;
            this.maxPages = maxPages;
            // The properties must be registered before RefreshProperties sets them.
            RegisterInterfaces();
            RefreshProperties();
        }

        #region Name
        protected string name;

        //friendly identifier of this group - usefulness to be determined!
        public string Name
        {
            get { return this.name; }
        }

        private string displayName = string.Empty;
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
        #endregion
        #region Page Width
        protected int pageWidth;

        //determines the number of handles that may be found on any given page within the group
        public int PageWidth
        {
            get { return pageWidth; }
        }
        #endregion
        #region Max Pages
        protected int maxPages;

        //determines the number of pages that are possible in this group - 0 or less indicates no maximum
        public int MaxPages
        {
            get { return maxPages; }
        }
        #endregion
        #region HoldEnabled
        private bool defaultHoldEnabled = true;
        public bool DefaultHoldEnabled
        {
            get { return defaultHoldEnabled; }
            set { defaultHoldEnabled = value; }
        }

        public bool HoldEnabled
        {
            get
            {
                // HoldInhibited takes priority over the override, and the override takes priority
                // over DefaultHoldEnabled.
                if (HoldInhibited == true)
                {
                    //forced off because we are in the middle of some hold action
                    return false;
                }

                switch (HoldOverride)
                {
                    case HandleHoldStates.AlwaysHold:
                        {
                            return true;
                        }
                    case HandleHoldStates.NeverHold:
                        {
                            return false;
                        }
                    default:
                        {
                            return DefaultHoldEnabled;
                        }
                }
            }
        }

        private HandleHoldStates holdHandleOverride;
        public HandleHoldStates HoldOverride
        {
            get { return holdHandleOverride; }
            set { holdHandleOverride = value; }
        }

        public bool HoldInhibited { get; set; }
        #endregion
        #region Action Provider
        protected ActionProvider actionProvider;

        //called by MenuManager - don't use
        protected ActionProvider Provider
        {
            get { return this.actionProvider; }
            set
            {
                // The previous provider is disposed before it is replaced.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }
                this.actionProvider = value;
            }
        }
        #endregion

        #region IDisposable Members
        public virtual void Dispose()
        {
            if (this.Provider != null)
            {
                this.Provider.Dispose();
            }
        }

        #endregion

        #region Page Controls
        public string PageName
        {
            get
            {
                if (CurrentPage != null)
                {
                    return CurrentPage.Name;
                }
                return String.Empty;
            }
        }
        private int page = 0; //the currently viewed page
        private int preUnfoldPage = 0; //the page that was on display before we unfolded
        public virtual int VisibleWidth
        {
            get { return PageWidth; }
        }

        public virtual int Page //the current page of the group being displayed
        {
            get
            {
                lock (handleLock)
                {
                    return page;
                }
            }
            set
            {
                // Setting the current value does nothing and raises no events.
                if (value == Page) return;
                // OnLeavingPage runs while the old page is still current, and OnPageChanged runs
                // after the change. Both run outside the lock, so handlers never run while
                // handleLock is held.
                OnLeavingPage();
                lock (handleLock)
                {
                    page = value;
                    UpdatePageProperties();
                }
                OnPageChanged();
            }
        }

        internal HandleGroupPage CurrentPage
        {
            get { return GetHandlePage(this.Page); }
        }

        /// <summary>
        /// Whether this handle group is currently excluded from page sync
        /// </summary>
        public bool ExcludeFromPageSync { get; set; }


        private HandleGroupUnfoldItem unfoldItem;

        /// <summary>
        /// Called when we need to "open" a page of handles to allow the user to do extra stuff with them. This sets the
        /// page to -ve values so that menu items can be displayed in place of handles.
        /// </summary>
        internal void EnterUnfold(HandleGroupUnfoldItem item)
        {
            // The page is saved before Page is set to -1 so that exit can return to it. unfoldItem
            // is assigned before the page change, so UpdatePageProperties already sees Unfolded as
            // true and numbers page -1 as 1.
            preUnfoldPage = Page;        
            unfoldItem = item;
            Provider.SetProperty(String.Format("Handles.{0}.CurrentUnfoldedItem", Name), UnfoldItem);
            Provider.SetProperty(String.Format("Handles.{0}.Unfolded", Name), Unfolded);
            Page = -1;
            UnfoldItem.Exitting += UnfoldItem_Exitting;
            UnfoldItem.PageChanged += UnfoldItem_PageChanged;
            // Held handles are stashed and released only when the unfold item asks to hide them.
            // They are put back when the item exits.
            if (UnfoldItem.HideHeldHandles)
            {
                BackupHeldHandles();
            }
        }

        void UnfoldItem_PageChanged(object sender, EventArgs e)
        {
            var unfoldItem = sender as HandleGroupUnfoldItem;
            // Events from an unfold item that is no longer the current one are ignored.
            if (unfoldItem != null && UnfoldItem == unfoldItem)
            {
                this.Page = unfoldItem.PageIndex;
            }
        }

        private void UnfoldItem_Exitting(object sender, EventArgs e)
        {
            var unfoldItem = sender as HandleGroupUnfoldItem;
            if (unfoldItem != null)
            {
                if (UnfoldItem == unfoldItem)
                {
                    Provider.SetProperty(String.Format("Handles.{0}.Unfolded", Name), false);
                    // Held handles are restored while the group still counts as unfolded.
                    // unfoldItem is then cleared before the page is restored, so
                    // UpdatePageProperties numbers the restored page as index + 1 instead of by
                    // its absolute value.
                    if (UnfoldItem.HideHeldHandles)
                    {
                        RestoreHeldHandles();
                    }

                    this.unfoldItem = null;
                    Page = preUnfoldPage;
                }
                // The handler is detached even for an item that is no longer current, so each
                // item's exit is handled by this group at most once.
                unfoldItem.Exitting -= UnfoldItem_Exitting;
            }
        }

        public bool Unfolded { get { return (UnfoldItem != null); } }

        public HandleGroupUnfoldItem UnfoldItem
        {
            get { return unfoldItem; }
        }

        private Dictionary<int, Handle> heldHandlesBackup;

        /// <summary>
        /// The held map is copied before each entry is released, because ReleaseHeldHandle removes
        /// entries from heldHandles. The copy keeps the handles for RestoreHeldHandles.
        /// ReleaseHeldHandle re-enters handleLock on the same thread, which lock allows.
        /// </summary>
        private void BackupHeldHandles()
        {
            lock (handleLock)
            {
                heldHandlesBackup = new Dictionary<int, Handle>(HeldHandles);

                var keys = heldHandlesBackup.Keys.ToList();
                foreach (var k in keys)
                {
                    ReleaseHeldHandle(k);
                }
            }
        }

        private void RestoreHeldHandles()
        {
            lock (handleLock)
            {
                if (heldHandlesBackup != null)
                {
                    foreach (var held in heldHandlesBackup.Values)
                    {
                        // HoldHandle re-holds a handle only while HoldEnabled is true, so a
                        // backed-up handle is dropped if holding was inhibited or overridden off
                        // in the meantime. It is also dropped if a different handle was held at
                        // the same index during the unfold.
                        if (!heldHandles.ContainsKey(held.Index))
                        {
                            HoldHandle(held);
                        }
                    }

                    // Clearing the backup makes a second restore do nothing.
                    heldHandlesBackup = null;
                }
            }
        }

        /// <summary>
        /// An event that is raised when the current page is being changed, right before a new page becomes the current page in the group. 
        /// OnPageChanged() is raised after the page has actually been changed.
        /// 
        /// our use case for this event, is the rotary handle reset to the unselected state, as going to a new page probably shouldn't leave us
        /// with an apparently selected set of playbacks
        /// </summary>
        internal void OnLeavingPage()
        {
            //Take a copy of the handles on this page and call the leaving event on them. 
            var handlesOnPage = new List<Handle>();
            lock (handleLock)
            {
                HandleGroupPage pg;
                // Handles are copied under the lock and notified after it is released.
                // TryGetHandlePage is used so that leaving a page never creates one.
                if (TryGetHandlePage(page, out pg))
                {
                    handlesOnPage.AddRange(pg.Handles);
                }
            }

            foreach (var h in handlesOnPage)
            {
                h.LeavingCurrentPage();
            }
        }

        /// <summary>
        /// Raised after the page for this group has been changed.
        /// </summary>
        public event EventHandler PageChanged;

        /// <summary>
        /// Raise the PageChanged - if implementing your own page control, call this.
        /// </summary>
        protected void OnPageChanged()
        {
            if (PageChanged != null)
            {
                PageChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when the legend for a page has changed.
        /// </summary>
        public event EventHandler<EventArgs<int>> PageLegendChanged;

        /// <summary>
        /// Raise the PageLegendChanged event - call if implementing a new pageControl.
        /// </summary>
        /// <param name="pageIndex"></param>
        protected void OnPageLegendChanged(int pageIndex)
        {
            if (PageLegendChanged != null)
            {
                PageLegendChanged(this, new EventArgs<int>(pageIndex));
            }
        }

        #endregion
        #region Handle Collection Methods

        //determines whether the given space is vacant in the group
        //NOTE: the HandleGroup class only knows about handles claimed in this way - it can contain handles not claimed using
        //the "Add" method in the deriving class
        public virtual bool Vacant(int page, int index, bool ignoreHeldHandles, bool ignoreLockedHandles)
        {
            lock (handleLock)
            {
                HandleGroupPage pg = this.GetHandlePage(page);
                // A PendingHandle counts as vacant. Held and lock entries are looked up by index
                // only, so unless they are ignored, a held or locked index reads as occupied on
                // every page. This call also creates the page if it does not exist.
                return (!pg.HandleAssignedAt(index) || pg.GetHandle(index) is PendingHandle)
                    && (ignoreLockedHandles || !LockedHandles.ContainsKey(index))
                    && (ignoreHeldHandles || !HeldHandles.ContainsKey(index));
            }
        }

        public bool Vacant(int index, bool ignoreHeldHandles, bool ignoreLockedHandles)
        {
            return Vacant(Page, index, ignoreHeldHandles, ignoreLockedHandles);
        }

        internal virtual void Add(Handle handle)
        {
            if (handle == null)
                throw new ArgumentException("The handle is a null reference. Claiming a handle with a null reference is not allowed!");

            //We use this to determine whether to raise an 'new page' event.
            int previousHandleCount = GetHandlePage(handle.Page).HandleCount;

            //NOTE: This assumes the handle has been taken from the firmware
            lock (handleLock)
            {
                // GroupName is copied from DisplayName when the handle is claimed. A later
                // DisplayName change does not reach handles already added.
                handle.GroupName = this.DisplayName;
                GetHandlePage(handle.Page).AssignHandle(handle);
            }

            // The count was read before the handle was assigned, so NewPage fires only when the
            // page had no handles beforehand. It is raised outside the lock.
            if (previousHandleCount == 0)
            {
                OnNewPage();
            }
        }

        internal virtual AcwHandleLocation GetAcwHandleLocationInGroup(Handle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("Parameter handle was null when trying to return an AcwHandleLocation in a HandleGroup.");
            }

            return HandleController.GetHandleLocation(handle);
        }

        /// <summary> 
        /// Event raised when a handle is claimed by this group.
        /// </summary> 
        public event EventHandler<HandleEventArgs> HandleClaimed;

        internal virtual void OnHandleClaimed(Handle handle)
        {
            this.OnHandleClaimed(new HandleEventArgs(handle));
        }

        protected void OnHandleClaimed(HandleEventArgs args)
        {
            if (HandleClaimed != null)
                HandleClaimed(this, args);
        }

        public event EventHandler<HandleEventArgs> HandleReleased;

        protected void OnHandleReleased(HandleEventArgs args)
        {
            if (HandleReleased != null)
                HandleReleased(this, args);
        }


        internal virtual void OnHandleReleased(Handle handle)
        {
            this.OnHandleReleased(new HandleEventArgs(handle));
        }

        public virtual void Replace(Handle handle)
        {
            this.GetHandlePage(handle.Page).ReplaceHandle(handle);
        }

        internal virtual void Release(Handle handle)
        {
            // The highlight and lock are cleared before the slot is freed. Passing release as true
            // keeps the handle's LockStateChanged callback from running.
            RemoveHighlight(handle);
            SetLockState(handle, LockStates.Unlocked, true);
            Release(handle.Page, handle.Index);
        }

        public virtual void Release(int page, int index)
        {
            Handle releasedHandle = null;
            var itemsEmpty = false;
            lock (handleLock)
            {
                var gpage = this.GetHandlePage(page);
                if (gpage != null && gpage.TryGetHandle(index, out releasedHandle))
                {
                    Handle heldHandle = null;
                    if (heldHandles.TryGetValue(index, out heldHandle))
                    {
                        // A held handle at this index is dropped only when it is the same instance
                        // being released. A handle held from another page keeps its hold.
                        if (heldHandle == releasedHandle)
                        {
                            //no wait! if the Held handle is the one being taking away, we should clear the held handle too.
                            heldHandles.Remove(index);
                            OnHeldHandleReleasedAsync(index);
                        }
                    }

                    gpage.RemoveHandle(releasedHandle);

                    // PageEmpty fires when this removal leaves the page with no handles. The page
                    // entry itself stays in Handles.
                    if (gpage.HandleCount == 0)
                    {
                        itemsEmpty = true;
                    }
                }
            }

            // The released and empty-page events are raised after the lock is released.
            if (releasedHandle != null)
            {
                OnHandleReleased(releasedHandle);
            }

            if (itemsEmpty)
            {
                OnPageEmpty();
            }
        }

        /// <summary> 
        /// Event raised when a handle is added to a page that was empty.
        /// </summary> 
        public event EventHandler NewPage;

        protected void OnNewPage()
        {
            // Page info is rebuilt before subscribers hear about the new page.
            this.OnPagesChanged();
            if (NewPage != null)
                NewPage(this, EventArgs.Empty);
        }

        public event EventHandler PageEmpty;

        protected void OnPageEmpty()
        {
            this.OnPagesChanged();
            if (PageEmpty != null)
                PageEmpty(this, EventArgs.Empty);
        }

        #endregion
        #region Page Control

        internal virtual HandleGroupPage GetHandlePage(int page)
        {
            lock (handleLock)
            {
                //pages are created on the fly as they are requested for the first time
                HandleGroupPage handlePage;
                // Pages are created on first request and are removed only by Reset. Any read
                // through GetHandlePage (Vacant, Item, GetMaxOccupiedIndex, SetPageName) can
                // therefore add an empty page that then shows in Pages and PageInfo.
                if (!this.Handles.TryGetValue(page, out handlePage))
                {
                    handlePage = CreateNewPage(page);
                    Handles[page] = handlePage;
                }
                return handlePage;
            }
        }

        public virtual int GetHandlePageIndex(Handle handle)
        {
            if (!this.Contains(handle))
                throw new ArgumentOutOfRangeException("handle", handle.Group, "The requested handle was not a part of this handle group");

            return handle.Page;
        }

        public virtual bool TryGetHandlePage(int pageIndex, out HandleGroupPage page)
        {
            // Unlike GetHandlePage, this never creates a page and does not take handleLock.
            return this.handles.TryGetValue(pageIndex, out page);
        }

        protected virtual HandleGroupPage CreateNewPage(int page)
        {
            return new HandleGroupPage(page);
        }

        /// <summary>
        /// Each slot resolves in this order: a held handle at this index (only when
        /// includeHeldHandles is true), then a FullyLocked handle, then the handle claimed on the
        /// requested page, and last a TransparentLocked handle if the page has nothing at that
        /// index. Held and lock entries are keyed by group index alone, so they apply at that index
        /// on every page.
        /// </summary>
        public virtual Handle Item(int page, int index, bool includeHeldHandles = false)
        {
            lock (handleLock)
            {
                Handle item = null;

                //a held handle always results in a simple return of the held handle - this takes priority over everything else
                //as the POI is pretty much the last word on what happens to this button.
                Handle heldHandle;
                if (includeHeldHandles && this.heldHandles.TryGetValue(index, out heldHandle))
                {
                    item = heldHandle;
                }

                LockedHandleSlot groupLockInfo = null;

                //at this point, the handle will be null if no held handle is found above.
                Handle lockedHandle = null;
                // Locks are skipped for negative pages. An unfolded view (page -1 and below)
                // therefore shows only its own handles, plus a held one when requested.
                if (item == null && page >= 0 && TryGetLockedHandle(index, out groupLockInfo))
                {
                    switch (groupLockInfo.LockState)
                    {
                        case LockStates.TransparentLocked:
                            //lookup the current page but allow us to return the handle above if no handle is found on the current page
                            lockedHandle = groupLockInfo.Handle;
                            break;
                        case LockStates.FullyLocked:
                            //return this value, regardless of whether the handle is on the current page
                            item = groupLockInfo.Handle;
                            break;
                        default:
                            break;
                    }
                }

                if (item == null)
                {
                    //continue resolving the handle that will be returned from this call
                    Handle itemOnPage = null;
                    // GetHandlePage creates an empty page if none exists yet. A lookup on a new
                    // page index therefore adds that page to Handles, and it appears in the page
                    // info from the next OnPagesChanged on.
                    if (GetHandlePage(page).TryGetHandle(index, out itemOnPage))
                    {
                        //common case - a standard handle claimed on this page, and we're not in a locked state where we need to return something else
                        //flagged as "TransparentLocked"
                        item = itemOnPage;
                    }
                    else
                    {
                        //handle wasn't found on ths page - return the locked handle if it exists. If no lockedHandle value was set above, we won't
                        //be able to find a handle to return - slightly pointless code, but perhaps a better idea for clarity as this function is quite baffling to be honest.
                        item = lockedHandle;
                    }
                }
                return item;
            }
        }

        /// <summary>
        /// Simple function to return handle at the given group index on the current page. For a more full option see Item(int page, int index).
        /// </summary>
        public virtual Handle Item(int index)
        {
            Handle item = null;
            lock (handleLock)
            {
                // The current page is used with held handles included.
                item = Item(Page, index, true);
            }
            return item;
        }


        //generic reference to a page, including it's handles
        public virtual ReadOnlyCollection<HandleGroupPage> Pages
        {
            get
            {
                lock (this.handleLock)
                {
                    // Callers get a copy, so later page creation does not change it.
                    return new List<HandleGroupPage>(handles.Values).AsReadOnly();
                }
            }
        }

        public virtual List<Handle> AllHandles()
        {
            lock (handleLock)
            {
                var list = new List<Handle>();
                foreach (var item in Handles.Keys)
                {
                    list.AddRange(Handles[item].Handles);
                }
                return list;
            }
        }

        public virtual bool Contains(Handle handle)
        {
            // Only group names are compared; a handle does not need to be stored in any page to
            // count as contained.
            return handle.Group == Name;
        }
        #endregion
        #region New Page & New Handle references

        public virtual IEnumerable<Handle> AllHandlesOnCurrentPage()
        {
            lock (this.handleLock)
            {
                var handles = new List<Handle>();
                // Item is called without held handles, so locked handles are included but
                // held-over ones are not.
                for (int i = 0; i < this.VisibleWidth; i++)
                {
                    var h = this.Item(this.Page, i, false);
                    if (h != null)
                    {
                        handles.Add(h);
                    }
                }
                return handles;
            }
        }

        /// <summary>
        /// Slightly artificial concept of the next handle as this really matters only on the system group, where you can only access
        /// the current page. 
        /// </summary>
        /// <returns></returns>
        public HandleReference NextFreeHandle()
        {
            // An empty current page always yields slot 0 of that page, even when other pages have
            // gaps.
            if (this.CurrentPage.HandleCount == 0)
            {
                return new HandleReference(this, 0);
            }

            int pageIndex = this.Page;
            int handleIndex = 0;

            var checkedAllPages = false;
            // Only the slot after the highest occupied index on each page is offered, and gaps
            // below it are not reused. Example: PageWidth 10, current page 2 with its highest
            // handle at 9 gives 9 + 1 = 10, which is not below 10, so page 3 is tried next.
            while (this.MaxPages <= 0 || pageIndex < this.MaxPages)
            {
                handleIndex = this.GetMaxOccupiedIndex(pageIndex) + 1;
                if (handleIndex < VisibleWidth)
                {
                    break;
                }

                //try next page
                pageIndex++;
                // When the end is reached, the search restarts once from page 0. With MaxPages 0
                // this happens at the first full page, and the loop then runs with no page limit
                // until it reaches a page with no handles, which gives index 0. With MaxPages
                // above 0 and every page full, the loop ends with pageIndex equal to MaxPages and
                // handleIndex at least VisibleWidth.
                if (pageIndex >= this.MaxPages && !checkedAllPages)
                {
                    //loop back to the first page and look for vacant handles there - we haven't checked to see whether
                    //there are any deleted slots on the pages we haven't visited yet
                    checkedAllPages = true;
                    pageIndex = 0;
                }
            }
            return new HandleReference(this.Name, pageIndex, handleIndex);
        }
        #endregion

        #region Action Methods

        public virtual void RegisterInterfaces()
        {
            Provider.RegisterAction(String.Format("Handles.{0}.ChangePage", Name), (Menus.IntHandler)ChangePage);
            Provider.RegisterAction(String.Format("Handles.{0}.NextPage", Name), (Menus.VoidHandler)NextPage);
            Provider.RegisterAction(String.Format("Handles.{0}.PreviousPage", Name), (Menus.VoidHandler)PreviousPage);

            Provider.RegisterProperty(String.Format("Handles.{0}.Pages", Name));
            Provider.RegisterProperty(String.Format("Handles.{0}.Unfolded", Name));
            Provider.RegisterProperty(String.Format("Handles.{0}.CurrentUnfoldedItem", Name));

            Provider.RegisterProperty(String.Format("Handles.{0}.Page.Index", Name));
            Provider.RegisterProperty(String.Format("Handles.{0}.Page.Name", Name));
            Provider.RegisterProperty(String.Format("Handles.{0}.Page.DisplayName", Name));
            // DisplayIndex starts at 1, matching page 0 before the first update.
            Provider.RegisterProperty(String.Format("Handles.{0}.Page.DisplayIndex", Name), 1);
        }

        protected virtual void RefreshProperties()
        {
            this.UpdatePageProperties(); //contains the code that is common with all the logic that needs to be executed when the group's page changes.

            Provider.FirePropertyChangedEvents(String.Format("Handles.{0}.Page.Index", Name));
            Provider.SetProperty(String.Format("Handles.{0}.Unfolded", Name), Unfolded);
            Provider.SetProperty(String.Format("Handles.{0}.CurrentUnfoldedItem", Name), unfoldItem);

            OnPagesChanged();
        }


        protected virtual void UpdatePageProperties()
        {
            var index = Page;
            var pageObj = this.GetHandlePage(index);

            // Example: page 0 displays as 1; unfolded page -1 displays as 1, and -2 as 2.
            int displayIndex;
            if (Unfolded)
            {
                //treat unfolded pages using their absolute page, so they can be -ve but still numbered normally
                displayIndex = Math.Abs(index);
            }
            else
            {
                displayIndex = index + 1;
            }

            this.Provider.SetProperty(String.Format("Handles.{0}.Page.Index", Name), index);
            this.Provider.SetProperty(String.Format("Handles.{0}.Page.Name", Name), pageObj.Name);

            // An unnamed page uses its display number as its DisplayName.
            if (!String.IsNullOrEmpty(pageObj.Name))
            {
                this.Provider.SetProperty(String.Format("Handles.{0}.Page.DisplayName", Name), pageObj.Name);
            }
            else
            {
                this.Provider.SetProperty(String.Format("Handles.{0}.Page.DisplayName", Name), displayIndex.ToString());
            }
            this.Provider.BeginSetProperty(String.Format("Handles.{0}.Page.DisplayIndex", Name), displayIndex);
        }

        public virtual void Reset()
        {
            // The unfold is exited first, so its handlers restore held handles and the page while
            // the old state still exists. Pages, holds and locks are replaced afterwards; the page
            // index and highlights are kept.
            if (UnfoldItem != null)
            {
                UnfoldItem.Exit();
            }

            lock (handleLock)
            {
                this.Handles = new Dictionary<int, HandleGroupPage>();
                heldHandles = new Dictionary<int, Handle>();
                LockedHandles = new Dictionary<int, LockedHandleSlot>();
            }
            RefreshProperties();
        }

        public virtual void ChangePage(int index)
        {
            Page = index;
        }

        public virtual void NextPage()
        {
            // Wraps from MaxPages - 1 back to 0. With MaxPages 0 or less this test never holds for
            // a non-negative page, so NextPage always goes to page 0.
            if (Page < MaxPages - 1)
            {
                Page++;
            }
            else
            {
                //wrap around
                Page = 0;
            }
        }

        public virtual void PreviousPage()
        {
            // From page 0 or any negative page, this wraps to MaxPages - 1, or to page 0 when
            // there is no maximum.
            if (Page <= 0)
            {
                Page = Math.Max(MaxPages - 1, 0);
            }
            else
            {
                Page--;
            }
        }


        public void SetPageName(int index, string name)
        {
            // GetHandlePage creates the page if needed, so naming an unused page adds it to the
            // page list.
            var page = this.GetHandlePage(index);
            if (page != null)
            {
                if (page.Name == name)
                {
                    //no change
                    return;
                }

                //set the name
                page.Name = name;

                // Menu properties are pushed only when the named page is the current one. Other
                // pages pick up their name on the next UpdatePageProperties.
                if (index == this.Page)
                {
                    //complete the job by updating the bindable properties this group earlier registered
                    Provider.SetProperty(String.Format("Handles.{0}.Page.Name", Name), page.Name);
                    Provider.SetProperty(String.Format("Handles.{0}.Page.DisplayName", Name), page.ToString());
                }

                OnPagesChanged();

                OnPageLegendChanged(index);
            }
        }

        public void SetPageName(string name)
        {
            this.SetPageName(this.Page, name);
        }

        #endregion

        #region Handle Lock Vacant Highlighting

        bool highlighting = false;

        public bool HighlightingVacant
        {
            get { return highlighting; }
            set
            {
                if (highlighting != value)
                {
                    highlighting = value;
                    OnVacantHighlightChanged();
                }
            }
        }

        public event EventHandler VacantHighlightChanged;

        private void OnVacantHighlightChanged()
        {
            if (VacantHighlightChanged != null)
            {
                VacantHighlightChanged(this, EventArgs.Empty);
            }
        }

        public void HighlightVacantHandles()
        {
            HighlightingVacant = true;
        }

        public void StopHighlightingVacantHandles()
        {
            HighlightingVacant = false;
        }
        #endregion

        #region Handle Highlight

        //a list (we show the keyboard device by highlighting multiple handles) of highlighted handles managed in this group.
        private List<Handle> highlightedHandles = new List<Handle>();

        /// <summary>
        /// Highlight a handle that is in this group. Just handles the nuances of hightlighting it.
        /// </summary>
        /// <param name="handle"></param>
        public void Highlight(Handle handle)
        {
            lock (handleLock)
            {
                if (!highlightedHandles.Contains(handle))
                {
                    // A handle already highlighted elsewhere is not taken over, so this group will
                    // not clear its highlight later.
                    if (!handle.Highlighted)
                    {
                        highlightedHandles.Add(handle);
                        handle.Highlighted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Remove the highlight from the given handle and reset the highlighting in this group. 
        /// </summary>
        /// <param name="handle"></param>
        public void RemoveHighlight(Handle handle)
        {
            lock (handleLock)
            {
                // Only handles that this group highlighted are unhighlighted here.
                if (highlightedHandles.Remove(handle))
                {                    
                    handle.Highlighted = false;
                }
            }
        }

        public void ClearHighlights()
        {
            lock (handleLock)
            {
                foreach (Handle h in highlightedHandles)
                {
                    h.Highlighted = false;
                }
                highlightedHandles.Clear();
            }
        }
        #endregion
        #region IXmlSerialisable methods

        protected virtual void SaveHandleGroupPagesContent(XmlWriter writer)
        {
            lock (handleLock)
            {
                foreach (var page in this.Handles.Values)
                {
                    foreach (Handle handle in page.Handles)
                    {
                        // Handles with StoreOnTitan set are skipped. Page names and the current
                        // page index are not written here.
                        if (handle.StoreOnTitan) continue;
                        handle.Save(writer);
                    }
                }
            }
        }

        protected virtual void LoadHandleGroupPages(XmlNode node)
        {
            if (node == null || node.Name != this.XmlNodeName)
                throw new ObvolinLoadShowException("Attempt to load a HandleGroup from a node that isn't a handleGroup");

            var pageAtt = node.SelectSingleNode("@page");
            if (pageAtt != null)
            {
                // int.Parse throws on a non-numeric attribute. Setting Page here fires the
                // page-leaving and page-changed events.
                this.Page = int.Parse(pageAtt.Value);
            }
            else
            {
                this.Page = 0;
            }
        }

        protected virtual void LoadHandleGroupPagesContent(XmlNode node)
        {
            var nodeList = node.SelectNodes("handleGroupPage");
            

            foreach (XmlNode n in nodeList)
            {
                //load the details for the pages, but the pages do not hold a collection of handles - THE GROUP is the home of handles,
                //and the handles know which group they are in
                var indexAtt = n.SelectSingleNode("@index");
                // Entries without an index are skipped. An entry that has an index must also carry
                // a name attribute.
                if (indexAtt != null)
                {
                    var index = int.Parse(indexAtt.Value);
                    var nameAtt = n.SelectSingleNode("@name");

                    // Page was already set by LoadHandleGroupPages, so naming the current page
                    // here also updates its menu properties.
                    this.SetPageName(index, nameAtt.Value);
                }
            }

            UpdatePageProperties();
            OnPagesChanged();
        }
        #endregion
        #region ISaveable Members

        public string XmlNodeName
        {
            get { return "handleGroup"; }
        }

        public virtual void Save(XmlWriter writer)
        {
            //trigger saving the child components using the writer cursor
            this.SaveHandleGroupPagesContent(writer);
        }

        public virtual void Load(XmlNode node)
        {
            // The current page must be set before page names are loaded.
            this.LoadHandleGroupPages(node);
            this.LoadHandleGroupPagesContent(node);
        }
        #endregion

        #region Hold Functions

        internal virtual Dictionary<int, Handle> HeldHandles
        {
            get { return heldHandles; }
        }

        public virtual Dictionary<int, Handle> HeldOverHandles
        {
            get
            {
                // This snapshot holds the held handles that Item does not resolve to on the
                // current page, keyed by group index.
                var overHandles = new Dictionary<int, Handle>();
                lock (handleLock)
                {
                    foreach (var kvp in HeldHandles)
                    {
                        if (IsHeldOver(Page, kvp.Value.Index))
                        {
                            overHandles.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                return overHandles;
            }
        }

        //checks whether a handle is being held for this group
        public virtual bool IsHeld(int index)
        {
            lock (handleLock)
            {
                return heldHandles.ContainsKey(index);
            }
        }

        /// <summary>
        /// Checks whether a handle is being held for this group and on this page. We use overs on character sets to hold the current char set across all pages.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual bool IsHeldOver(int page, int index)
        {
            lock (handleLock)
            {
                // IsHeld re-enters handleLock on the same thread.
                return IsHeld(index) && !IsOnPage(heldHandles[index], page);
            }
        }

        public bool IsOnPage(Handle item, int page)
        {
            Handle onPageItem = null;
            // The comparison is by reference against Item without held handles, so a handle locked
            // at that index counts as on the page. A null item always counts as on the page.
            if (item != null)
            {
                onPageItem = Item(page, item.Index, false);
            }
            return onPageItem == item;
        }

        public virtual bool IsMatchingPage(string itemGroupName, int itemPage, int groupPage)
        {
            return itemGroupName == Name && itemPage == groupPage;
        }

        /// <summary>
        /// Simple function to test whether the requested group range exists
        /// </summary>
        /// <param name="firstHandle">The group index of the first handle</param>
        /// <param name="width">The total number of handles in this group</param>
        /// <returns>True if the group range exists</returns>
        public virtual bool CheckHandleGroupInRange(int firstHandle, int width)
        {
            bool exists = true;

            if ((firstHandle < 0) || (width < 0))
            {
                throw new ArgumentOutOfRangeException("firstHandle, width", "Cannot accept a negative value for a handle index or handle range");
            }

            //Check the user has enough handles defined
            if (MaxPages > 0)
            {
                int totalHandles = PageWidth * MaxPages;
                // This is the 1-based flat position of the last requested handle. Example:
                // PageWidth 10, MaxPages 4, Page 1, firstHandle 5, width 6 gives 5 + 1 + 10 + 5 =
                // 21, which is within the 40 available.
                int endHandleOnCurrentPage = firstHandle + 1 + Page * PageWidth + (width - 1);

                if (endHandleOnCurrentPage > totalHandles)
                {
                    exists = false;
                }
            }

            return exists;
        }

        public HandleReferenceList ConvertHandleReferences(List<int> handleList)
        {
            var refs = new HandleReferenceList();
            for (int n = 0; n < handleList.Count; ++n)
            {
                // Every index is placed on the current page, with no range check.
                refs.Add(new HandleReference(Name, Page, handleList[n]));
            }
            return refs;
        }

        /// <summary>
        /// Utility to get a handle reference list from handlegroup, starting point + range
        /// </summary>
        /// <param name="firstHandle">The group index of the first handle</param>
        /// <param name="width">The total number of handles in this group</param>
        /// <returns>list of handle references</returns>
        public HandleReferenceList GetPagedHandleReferences(int firstHandle, int width)
        {
            // negative handle index or width range are not allowed
            if ((firstHandle < 0) || (width < 0))
            {
                throw new ArgumentOutOfRangeException("firstHandle, width", "Cannot accept a negative value for a handle index or handle range");
            }

            if (!CheckHandleGroupInRange(firstHandle, width))
            {
                throw new ArgumentOutOfRangeException("width, firstHandle", "Total number of handles requested exceeds the maximum handles defined by MaxPage and PageWidth");
            }

            HandleReferenceList handleRefList = new HandleReferenceList();

            int desiredIndex = firstHandle;

            //Check whether we would move to a new page
            if (MaxPages > 0)
            {
                desiredIndex += Page * PageWidth;
            }

            for (int i = 0; i < width; i++)
            {
                int desiredPage;
                int desiredHandle;

                //Check whether we would step off the page
                if (MaxPages > 0)
                {
                    // This maps a flat index to a page and slot. Example: PageWidth 10, current
                    // page 1, firstHandle 8, width 4 gives flat indices 18 to 21, which are page 1
                    // slots 8 and 9, then page 2 slots 0 and 1.
                    desiredPage = desiredIndex / PageWidth;
                    desiredHandle = desiredIndex % PageWidth;
                }
                else
                {
                    // With no page limit nothing wraps. Every reference stays on the current page,
                    // and the slot index can reach or pass PageWidth.
                    desiredPage = Page;
                    desiredHandle = desiredIndex;
                }

                handleRefList.Add(new HandleReference(Name, desiredPage, desiredHandle));

                desiredIndex++;
            }

            return handleRefList;
        }
        /// <summary>
        /// This marks this particular handle index as held and it will therefore be displayed on all pages
        /// </summary>
        /// <param name="item">The handle to hold</param>
        public virtual void HoldHandle(Handle item)
        {
            Handle heldItem = null;

            lock (handleLock)
            {
                // Holding is skipped without error while HoldEnabled is false or when the index is
                // negative.
                if (HoldEnabled && item.Index >= 0)
                {
                    // Only one handle per group index may be held, across all pages. Holding the
                    // same instance again does nothing; holding a different one throws.
                    if (this.heldHandles.TryGetValue(item.Index, out heldItem))
                    {
                        if (heldItem == item)
                        {
                            //item already held
                            return;
                        }
                        else
                        {
                            throw new ApplicationException("A handle is already held at this index. Only one item per group index may be held.");
                        }
                    }
                    this.heldHandles.Add(item.Index, item);
                }
            }
        }

        /// <summary>
        /// This releases the hold on the specified item
        /// </summary>
        /// <param name="item">The item to release</param>
        public virtual void ReleaseHeldHandle(Handle item)
        {
            ReleaseHeldHandle(item.Index);
        }

        
        /// <summary>
        /// Gets a list of handles that are held on pages other than this one.
        /// 
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public virtual IEnumerable<Handle> GetHeldOverHandles(int page)
        {
            var heldOverHandles = new List<Handle>();

            // Unlike IsHeldOver, this compares the handle's own Page field and reads HeldHandles
            // without taking the lock.
            foreach (var item in HeldHandles.Values)
            {
                if (item.Page != page)
                {
                    heldOverHandles.Add(item);
                }
            }

            return heldOverHandles;
        }

        /// <summary>
        /// This releases the hold on the specified handle index for all pages
        /// </summary>
        /// <param name="index">The index of the handle to release</param>
        public virtual void ReleaseHeldHandle(int index)
        {
            lock (handleLock)
            {
                Handle handle;
                if (heldHandles.TryGetValue(index, out handle))
                {
                    if (handle is ILevelMatchHandle)
                    {
                        //turn off the matching in case the 'soft button press query' is blocked
                        ((ILevelMatchHandle)handle).IsMatched = false;
                    }

                    // The change event is queued only when an entry was actually removed.
                    if (heldHandles.Remove(index))
                    {
                        OnHeldHandleReleasedAsync(index);
                    }
                }
            }
        }

        public event EventHandler<EventArgs<int>> HeldOrLockedHandleChanged;

        protected void OnHeldHandleReleasedAsync(int index)
        {
            if (HeldOrLockedHandleChanged != null)
            {
                // BeginInvoke runs the handler on a thread-pool thread, so subscribers may run
                // after this method returns and after handleLock is released.
                new Menus.IntHandler(OnHeldOrLockedHandleChanged).BeginInvoke(index, null, null);
            }
        }

        protected void OnHeldOrLockedHandleChanged(int index)
        {
            // Exceptions from subscribers are logged and swallowed, so a failing handler cannot
            // break lock changes or held releases.
            try
            {
                if (HeldOrLockedHandleChanged != null)
                {
                    HeldOrLockedHandleChanged(this, new EventArgs<int>(index));
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }
        #endregion

        #region Lock functions

        public enum LockStates
        {
            Unlocked,
            /// <summary>
            /// A TransparentLocked handle shows only where the page has no handle at that index.
            /// </summary>
            TransparentLocked,
            /// <summary>
            /// A FullyLocked handle shows over every page's handle at that index.
            /// </summary>
            FullyLocked
        }

        //each page is consider locked, with this structure holding the all info but the particular handle on the page.
        //so, its info that relates to the whole page.
        internal class LockedHandleSlot
        {
            #region Fields
            private readonly Handle handle;
            private readonly LockStates lockState;
            #endregion
            /// <summary>
            /// A slot is immutable, so a state change replaces the whole slot.
            /// </summary>
            public LockedHandleSlot(Handle handle, LockStates state)
            {
                this.handle = handle;
                this.lockState = state;
            }

            #region Properties
            public Handle Handle
            {
                get { return handle; }
            }
            public LockStates LockState
            {
                get { return lockState; }
            }
            #endregion
        }

        private Dictionary<int, LockedHandleSlot> lockedHandles = new Dictionary<int, LockedHandleSlot>();


        internal Dictionary<int, LockedHandleSlot> LockedHandles
        {
            get { return lockedHandles; }
            set { lockedHandles = value; }
        }

        public bool IsLocked(int index)
        {
            lock (handleLock)
            {
                return LockedHandles.ContainsKey(index);
            }
        }

        /// <summary>
        /// gets a locked handle for a location, allowing us to determine whether the slot is 
        /// currently locked, and the types of lock
        /// </summary>
        /// <param name="index"></param>
        /// <param name="lockInfo"></param>
        /// <returns></returns>
        internal virtual bool TryGetLockedHandle(int index, out LockedHandleSlot lockInfo)
        {
            return LockedHandles.TryGetValue(index, out lockInfo);
        }

        /// <summary>
        /// Sets the lock state of the specified handle
        /// </summary>
        /// <param name="handle">The handle to set the lock state of</param>
        /// <param name="state">The new lock state</param>
        public virtual void SetLockState(Handle handle, LockStates state, bool release, 
            Weltezo.Menus.Property.MenuPropertyAuthorTypes author = Menus.Property.MenuPropertyAuthorTypes.System)
        {
            // When the handle already has the requested state, nothing changes and no event is
            // raised.
            if (GetLockState(handle) != state)
            {
                var lockSet = false;
                switch (state)
                {
                    case LockStates.Unlocked:
                        LockedHandleSlot current;
                        lock (handleLock)
                        {
                            if (LockedHandles.TryGetValue(handle.Index, out current))
                            {
                                // Unlocking removes a slot only if it holds this same handle. A
                                // lock left by another handle at the same index stays in place.
                                if (HandleComparer.HandlesAreEqual(current.Handle, handle))
                                {
                                    LockedHandles.Remove(handle.Index);
                                    lockSet = true;
                                }
                            }
                        }
                        break;
                    case LockStates.FullyLocked:
                    case LockStates.TransparentLocked:
                        var slot = new LockedHandleSlot(handle, state);
                        lock (handleLock)
                        {
                            // Locking replaces any slot at this group index, including one held by
                            // a different handle. The lock then applies at that index on every
                            // page.
                            LockedHandles[handle.Index] = slot;
                        }
                        lockSet = true;
                        break;

                    default:
                        throw new ObvolinExpertPanelException("Unimplemented lock state");
                }

                if (lockSet)
                {
                    // This event is raised on the caller's thread. Releasing a held handle raises
                    // the same event on a queued thread.
                    OnHeldOrLockedHandleChanged(handle.Index);
                    // release suppresses the handle's own LockStateChanged callback;
                    // Release(Handle) passes true when unlocking a handle on its way out.
                    if (!release)
                    {
                        handle.LockStateChanged(author);
                    }
                }
            }
        }

        internal LockStates GetLockState(Handle handle)
        {
            LockedHandleSlot current = null;
            lock (handleLock)
            {
                if (LockedHandles.TryGetValue(handle.Index, out current))
                {
                    if (HandleComparer.HandlesAreEqual(current.Handle, handle))
                    {
                        return current.LockState;
                    }
                    else
                    {
                        // Reports Unlocked when the slot at this index belongs to another handle.
                        return LockStates.Unlocked;
                    }

                }
                else
                {
                    return LockStates.Unlocked;
                }
            }
        }
        #endregion

        #region Pages Properties

        protected virtual void OnPagesChanged()
        {
            UpdateHandlePagesInfo();

            if (PagesChanged != null)
            {
                PagesChanged(this, EventArgs.Empty);
            }
        }

        public virtual void UpdateHandlePagesInfo()
        {
            var pagesInfo = new Dictionary<int, HandleGroupPageInfo>();
            lock (handleLock)
            {
                // Every page entry is included, even empty ones created by lookups. The map is
                // built under the lock and published outside it.
                foreach (var kvp in Handles)
                {
                    var info = new HandleGroupPageInfo();
                    info.PageIndex = kvp.Key;
                    info.PageLegend = kvp.Value.Name;
                    pagesInfo.Add(kvp.Key, info);
                }
            }
            Provider.SetProperty(String.Format("Handles.{0}.Pages", Name), pagesInfo);
            PageInfo = pagesInfo;
        }

        public Dictionary<int, HandleGroupPageInfo> PageInfo { get; protected set; }

        public event EventHandler PagesChanged;

        #endregion
        #region Page management

        public int GetMaxOccupiedIndex()
        {
            return GetMaxOccupiedIndex(Page);
        }

        public int GetMaxOccupiedIndex(int page)
        {
            lock (handleLock)
            {
                var indices = GetHandlePage(page).OccupiedIndices;
                // An empty page returns -1, so callers adding 1 get slot 0.
                if (indices.Any())
                {
                    return Algorithms.Maximum(indices);
                }
                return -1;
            }
        }

        /// <summary>
        /// Returns the highest page index of all handles in this group
        /// </summary>
        /// <returns>highest page index in group</returns>
        public virtual int GetMaxOccupiedPage()
        {
            lock (handleLock)
            {
                // Returns 0 both when no page has handles and when only page 0 has them. Negative
                // pages never count.
                int maxPageIndex = 0;

                foreach (var page in this.handles.Values)
                {
                    if ((page.HandleCount > 0) && (page.Index > maxPageIndex))
                    {
                        maxPageIndex = page.Index;
                    }
                }

                return maxPageIndex;
            }
        }

        // When true, this will output zero-based page numbers (ie. 0, 1, 2 etc. rather than 1, 2, 3 etc.)
        public bool ZeroBasedPages { get; set; }

        public virtual string GetPageName(int page, PageNameFormat format)
        {
            HandleGroupPage pageObj;
            string pageName;

            // A page that was never created gives an empty legend and is not created.
            if (TryGetHandlePage(page, out pageObj))
            {
                pageName = pageObj.Name;
            }
            else
            {
                pageName = string.Empty;
            }

            return FormatPageName(format, page, pageName);
        }

        protected string FormatPageName(PageNameFormat format, int page, string pageName)
        {
            switch (format)
            {
                case PageNameFormat.IndexLabelOnly:
                    return GetLabelForPageIndex(page);
                case PageNameFormat.LegendOnly:
                    return pageName;
                case PageNameFormat.LegendIfSetLabelOtherwise:
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        return pageName;
                    }
                    return GetLabelForPageIndex(page);
                case PageNameFormat.LabelAndLegend:
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        // Example, with ZeroBasedPages off: page 2 named Room gives "3 'Room'".
                        return string.Format("{0} '{1}'", this.GetLabelForPageIndex(page), pageName);
                    }
                    return GetLabelForPageIndex(page);
                default:
                    throw new NotImplementedException("Unknown Page format type");
            }
        }

        /// <summary>
        /// Return a name for the page that the handle belongs to, in the group, in the requested format.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="format">How the page index label and legend are combined</param>
        /// <returns></returns>

        public virtual string GetPageName(Handle handle, PageNameFormat format)
        {
            // Group membership is decided by name alone.
            if (handle.Group != Name)
            {
                throw new ArgumentException("Can't get page details for a group that is not this one");
            }

            return GetPageName(handle.Page, format);
        }

        public virtual string GetLabelForPageIndex(int page)
        {
            // Example: page 0 gives "1", or "0" with ZeroBasedPages.
            return (page + (ZeroBasedPages ? 0 : 1)).ToString();
        }

        public enum PageNameFormat
        {
            IndexLabelOnly, //ie. "1"
            LegendOnly, //ie. "Room Playbacks"
            LegendIfSetLabelOtherwise, //tablet & titan playbacks peripheries have both index labels and legends, but almost never showed both.
            LabelAndLegend //ie. "Page 1 'Room Playbacks', would probably seem wrong for buttons
        }
        #endregion
        #region Live/Blind

        public virtual bool StoreOnTitan
        {
            get { return true; }
        }

        public virtual bool AllowInSystem { get; set; }
        public HashSet<string> AllowHandles { get; set; }
        public HashSet<string> DenyHandles { get; set; }

        public bool IsAllowedInGroup<THandle>()
        {
            return IsAllowedInGroup(typeof (THandle));
        }

        public bool IsAllowedInGroup(Type handleType)
        {
            return IsAllowedInGroup(Handle.GetHandlePath(handleType));
        }

        public bool IsAllowedInGroup(string handlePath)
        {
            // The protected constructor creates both sets, so this throws only after a caller has
            // set one to null.
            if (AllowHandles == null || DenyHandles == null) throw new InvalidOperationException("The allow or deny handles have not been set for this group yet.");

            // Allow prefixes are checked first, so a path that matches both an allow prefix and a
            // deny prefix is allowed.
            if (AllowHandles.Any(item => handlePath.StartsWith(item))) return true;
            if (DenyHandles.Any(item => handlePath.StartsWith(item))) return false;
            // A path that matches neither list is allowed only if the allow set contains the
            // literal entry "*". In the prefix tests "*" matches only paths that start with "*".
            if (!AllowHandles.Contains("*")) return false;

            return true;
        }

        #endregion
    }
}
