/*
 * Keeps a named group of handles arranged in pages of fixed width, tracks which page is current,
 * and lets a handle be held or locked at a slot index so it shows up whatever page is current.
 * Each page is a dictionary from slot index to handle, and pages are created on demand the first
 * time any page index is looked up. Item(index) settles what a slot shows: a held handle comes
 * first, then a fully locked handle, then the current page's entry, then a transparently locked
 * handle. The dictionaries are guarded by one shared lock object. The current page, unfold state
 * and page list are published through an ActionProvider under property names built from the group
 * name, and the constructor registers ChangePage, NextPage and PreviousPage as actions. Unfolding
 * moves to page -1 and follows the unfold item's pages, then returns to the earlier page and puts
 * back any held handles it had cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles.UnfoldHandles;
using Weltezo.Titan.Controllers.Monitors;
using Weltezo.Titan.Controllers.Properties;

using System.Xml;
using Weltezo.Personality;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Dispose only disposes the action provider. Save and Load use the "handleGroup" node name
    /// that LoadHandleGroupPages checks for.
    /// </summary>
    public class HandleGroup : IDisposable, ISaveable
    {
        #region Data Members
        /// <summary>
        /// The group name appears in every published property and action name, and Contains and
        /// GetPageName compare handles against it.
        /// </summary>
        protected string name;
        /// <summary>
        /// Slots per page. GetPagedHandleReferences and CheckHandleGroupInRange use it to map flat
        /// slot positions onto pages.
        /// </summary>
        protected int pageWidth;
        /// <summary>
        /// A value of 0 or less means the page count has no limit in NextFreeHandle,
        /// CheckHandleGroupInRange and GetPagedHandleReferences.
        /// </summary>
        protected int maxPages;
        /// <summary>
        /// Only AlwaysHold and NeverHold change HoldEnabled. Any other value makes it fall back to
        /// defaultHoldEnabled.
        /// </summary>
        private HandleHoldStates holdHandleOverride;

        /// <summary>
        /// Maps page index to page. Entries are added lazily by GetHandlePage, so reading a page
        /// that has never been used leaves an empty entry behind. Page -1 gets an entry this way
        /// during an unfold.
        /// </summary>
        private Dictionary<int, HandleGroupPage> handles = new Dictionary<int, HandleGroupPage>();

        /// <summary>
        /// Keyed by slot index only, not by page, so the whole group can hold at most one handle
        /// per slot.
        /// </summary>
        private Dictionary<int, Handle> heldHandles = new Dictionary<int, Handle>();
        private string displayName = string.Empty;
        /// <summary>
        /// Guards handles, heldHandles, lockedHandles and highlightedHandles. Several public
        /// members take it again while it is already held, which works because C# lock is
        /// re-entrant on the same thread.
        /// </summary>
        protected object handleLock = new object();
        private bool defaultHoldEnabled = true;
        /// <summary>
        /// Current page index. It is -1 while an unfold is active.
        /// </summary>
        protected int page;
        protected ActionProvider actionProvider = new ActionProvider();
        private List<Handle> highlightedHandles = new List<Handle>();
        /// <summary>
        /// Keyed by slot index like heldHandles, so a lock applies to that slot on every page with
        /// a non-negative index.
        /// </summary>
        private Dictionary<int, LockedHandleSlot> lockedHandles = new Dictionary<int, LockedHandleSlot>();
        /// <summary>
        /// The page that was current when EnterUnfold ran. UnfoldItem_Exitting returns to it.
        /// </summary>
        private int preUnfoldPage;
        private HandleGroupUnfoldItem unfoldItem;

        #endregion

        #region PagesChanged Event

        /// <summary>
        /// The private setter lets Reset swap in a new, empty dictionary instead of clearing the
        /// existing one.
        /// </summary>
        private Dictionary<int, HandleGroupPage> Handles
        {
            get { return handles; }
            set { handles = value; }
        }

        public event EventHandler PagesChanged;

        #endregion

    
        #region Constructors

        /// <summary>
        /// Leaves the name, width and page limit unset. It registers no actions or properties and
        /// publishes nothing.
        /// </summary>
        protected HandleGroup()
        {
        }

        /// <summary>
        /// Registers the actions and properties first, then RefreshProperties publishes page 0 and
        /// the page list. Both calls are virtual, so a derived override runs before the derived
        /// constructor's own body.
        /// </summary>
        public HandleGroup(string name, int pageWidth, int maxPages)
        {
            this.name = name;
            this.pageWidth = pageWidth;
            this.maxPages = maxPages;
            RegisterInterfaces();
            RefreshProperties();
        }

        #endregion

        #region general properties

        public string Name
        {
            get { return name; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public int PageWidth
        {
            get { return pageWidth; }
        }

        public int MaxPages
        {
            get { return maxPages; }
        }

        public bool DefaultHoldEnabled
        {
            get { return defaultHoldEnabled; }
            set { defaultHoldEnabled = value; }
        }

        /// <summary>
        /// For example, with HoldOverride set to NeverHold, this returns false even if
        /// DefaultHoldEnabled is true, and HoldHandle then ignores every request.
        /// </summary>
        public bool HoldEnabled
        {
            get
            {
                switch (HoldOverride)
                {
                    case HandleHoldStates.AlwaysHold:
                        return true;
                    case HandleHoldStates.NeverHold:
                        return false;
                    default:
                        return DefaultHoldEnabled;
                }
            }
        }

        public HandleHoldStates HoldOverride
        {
            get { return holdHandleOverride; }
            set { holdHandleOverride = value; }
        }

        /// <summary>
        /// CurrentPage goes through GetHandlePage, so reading this property creates an empty entry
        /// for the current page if none exists.
        /// </summary>
        public string PageName
        {
            get
            {
                if (CurrentPage != null)
                {
                    return CurrentPage.Name;
                }

                return string.Empty;
            }
        }

        #endregion

        

        #region Number of Visible Pages

        /// <summary>
        /// Slot count per visible page. AllHandlesOnCurrentPage and NextFreeHandle use it as their
        /// upper bound, so a subclass can widen or narrow them by overriding this.
        /// </summary>
        public virtual int VisibleWidth
        {
            get { return PageWidth; }
        }

        #endregion

        #region Current Page Methods

        /// <summary>
        /// Gets the current page for the handle group. Setting this does not call OnNewPage
        /// </summary>
        public virtual int Page
        {
            get
            {
                lock (handleLock)
                {
                    return page;
                }
            }
            // Order matters here. Handles on the outgoing page get LeavingCurrentPage before the
            // index changes, and the published page properties are updated while the lock is held.
            // Setting the page it is already on still triggers both of those steps but does not
            // raise PageChanged.
            set
            {
                OnLeavingPage();

                int oldPage = page;

                lock (handleLock)
                {
                    page = value;
                    // Page reads the field again through its getter, which takes handleLock a
                    // second time on the same thread.
                    PageProperties = Page;
                }
        
                if (oldPage != page)
                {
                    OnPageChanged();
                }
            }
        }

        internal HandleGroupPage CurrentPage
        {
            get { return GetHandlePage(Page); }
        }

        #endregion

        #region Unfolding handles

        /// <summary>
        /// Sets unfoldItem before changing the page, so PageProperties formats page -1 with the
        /// unfolded rule and shows display index 1. Held handles are backed up only after the page
        /// switch, and only when the item asks for them to be hidden.
        /// </summary>
        internal void EnterUnfold(HandleGroupUnfoldItem item)
        { 
            preUnfoldPage = this.Page;
            this.unfoldItem = item;

            Provider.SetProperty("Handles." + Name + ".CurrentUnfoldedItem", unfoldItem);
            Provider.SetProperty("Handles." + Name + ".Unfolded", Unfolded);
            Page = -1; // set to -1, to ensure that we are always notified when we return
            item.Exitting+=new EventHandler(UnfoldItem_Exitting);
            item.PageChanged+=new EventHandler(UnfoldItem_PageChanged);
            if (item.HideHeldHandles)
            {
                this.BackupHeldHandles();
            }
        }

        /// <summary>
        /// Follows the unfold item's own paging while it is the active unfold. Events from any
        /// other item are ignored.
        /// </summary>
        private void UnfoldItem_PageChanged(object sender, EventArgs e)
        {
            HandleGroupUnfoldItem item = sender as HandleGroupUnfoldItem;
            if (item != null && UnfoldItem == item)
            {
                Page = item.PageIndex;
            }
        }

        /// <summary>
        /// Publishes Unfolded false and clears unfoldItem before restoring the page, so
        /// PageProperties uses the folded rule again. For example, a preUnfoldPage of 2 publishes
        /// display index 3. Held handles come back before the page switch.
        /// </summary>
        private void UnfoldItem_Exitting(object sender, EventArgs e)
        {
            HandleGroupUnfoldItem item = sender as HandleGroupUnfoldItem;
            if (item != null)
            {
                if (UnfoldItem == item)
                {
                    Provider.SetProperty("Handles." + Name + ".Unfolded", false);
                    if (item.HideHeldHandles)
                    {
                        this.RestoreHeldHandles();
                    }
                    this.unfoldItem = null;
                    Page = preUnfoldPage;
                }

                // The exit handler is removed even when the sender is no longer the active unfold
                // item.
                item.Exitting -= new System.EventHandler(UnfoldItem_Exitting);
            }
        }

        public bool Unfolded
        {
            get { return UnfoldItem != null; }
        }

        public HandleGroupUnfoldItem UnfoldItem
        {
            get { return unfoldItem; }
        }

        /// <summary>
        /// Copies the held handles first so the loop can walk the copy while ReleaseHeldHandle
        /// removes entries from heldHandles. Each release queues its own HeldOrLockedHandleChanged
        /// notification.
        /// </summary>
        private void BackupHeldHandles()
        {
            lock (handleLock)
            {
                this.heldHandlesBackup = new Dictionary<int, Handle>(this.HeldHandles);
                foreach (int index in this.heldHandlesBackup.Keys)
                {
                    this.ReleaseHeldHandle(index);
                }
            }
        }

        /// <summary>
        /// Each handle goes back through HoldHandle, so it is skipped when hold is disabled or its
        /// index is negative. It is also skipped if a different handle was held at the same index
        /// during the unfold.
        /// </summary>
        private void RestoreHeldHandles()
        {
            lock (handleLock)
            {
                if (this.heldHandlesBackup != null)
                {
                    foreach (Handle handle in this.heldHandlesBackup.Values)
                    {
                        if (!heldHandles.ContainsKey(handle.Index))
                        {
                            this.HoldHandle(handle);
                        }
                    }
                    // The backup is cleared once it has been used, so a later restore does nothing
                    // until BackupHeldHandles runs again.
                    this.heldHandlesBackup = null;
                }
            }
        }

        /// <summary>
        /// Not null only between BackupHeldHandles and RestoreHeldHandles while an unfold that
        /// hides held handles is active.
        /// </summary>
        private Dictionary<int, Handle> heldHandlesBackup;
        #endregion

        #region OnLeavingPage

        /// <summary>
        /// Called from <see cref="Page"/> when moving to a new page to allow handles to run any necessary code
        /// on leaving the page.
        /// </summary>
        internal void OnLeavingPage()
        {
            // Uses TryGetHandlePage so no entry is created for a page that was never used. The
            // handles are copied under the lock, and LeavingCurrentPage is called on each one only
            // after the lock is released.
            List<Handle> handlesOnOldPage = new List<Handle>();
            lock (handleLock)
            {
                HandleGroupPage oldPage;
                if (this.TryGetHandlePage(page, out oldPage))
                {
                    handlesOnOldPage.AddRange(oldPage.Values);
                }
            }
            foreach (Handle handle in handlesOnOldPage)
            {
                handle.LeavingCurrentPage();
            }
        }
        #endregion

        #region PageChanged event
        /// <summary>
        /// Called when the active page changes.
        /// </summary>
        public event EventHandler PageChanged;
      

        /// <summary>
        /// Raised on the caller's thread. The Page setter raises it only when the index actually
        /// changed.
        /// </summary>
        protected void OnPageChanged()
        {
            if (PageChanged != null)
            {
                PageChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region PageLegendChanged event

        /// <summary>
        /// Called when the legend on a specific page has changed
        /// </summary>
        public event EventHandler<EventArgs<int>> PageLegendChanged;

        /// <summary>
        /// Called when the legend on a specific page has changed
        /// </summary>
        protected void OnPageLegendChanged(int pageIndex)
        {
            // Raised by SetPageName for the page whose name changed, whether or not that page is
            // current.
            if (PageLegendChanged != null)
                PageLegendChanged(this, new EventArgs<int>(pageIndex));
        }

        #endregion

        #region Vacant Methods

        /// <summary>
        /// A slot is vacant when the page has no entry there, or the entry is null or a
        /// PendingHandle. Unless told to ignore them, a lock or held handle at that slot index also
        /// makes it occupied, whatever page it belongs to. Example: page 2 is empty at slot 4, but
        /// slot 4 is locked, so this returns false unless ignoreLockedHandles is true.
        /// </summary>
        public virtual bool Vacant(int page, int index, bool ignoreHeldHandles, bool ignoreLockedHandles)
        {
            lock (handleLock)
            {               
                return (!GetHandlePage(page).ContainsKey(index) || GetHandlePage(page)[index] == null || (GetHandlePage(page)[index] is PendingHandle)) &&
                    (ignoreLockedHandles || !LockedHandles.ContainsKey(index)) && (ignoreHeldHandles || !HeldHandles.ContainsKey(index));
            }
        }

        /// <summary>
        /// Same vacancy test, applied to the current page.
        /// </summary>
        public bool Vacant(int index, bool ignoreHeldHandles, bool ignoreLockedHandles)
        {
            return Vacant(Page, index, ignoreHeldHandles, ignoreLockedHandles);
        }

        #endregion

        #region Add Method

        /// <summary>
        /// Checks for an empty page before adding, so NewPage fires whenever a page goes from zero
        /// handles to one, including a page that was emptied earlier. Dictionary.Add throws if the
        /// slot is already taken. The handle's GroupName is set to DisplayName, not Name.
        /// </summary>
        internal virtual void Add(Handle handle)
        {
            if (handle == null)
            {
                throw new ArgumentException(
                    "The handle is a null reference. Claiming a handle with a null reference is not allowed!");
            }

            bool newPageAdded = GetHandlePage(handle.Page).Count == 0;

            lock (handleLock)
            {
                handle.GroupName = DisplayName;
                GetHandlePage(handle.Page).Add(handle.Index, handle);
            }

            if (newPageAdded)
            {
                OnNewPage();
            }
        }

        /// <summary>
        /// Rejects null, then delegates to HandleController, so the group's own page layout plays
        /// no part in the result.
        /// </summary>
        internal virtual AcwHandleLocation GetAcwHandleLocationInGroup(Handle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException(
                    "Parameter handle was null when trying to return an AcwHandleLocation in a HandleGroup.");
            }
            return HandleController.GetHandleLocation(handle);
        }

        #endregion

        #region HandleClaimed event

        /// <summary>
        /// Called when a new handle is claimed
        /// 
        /// Provides the new handle as a parameter
        /// </summary>
        public event EventHandler<HandleEventArgs> HandleClaimed;

        /// <summary>
        /// Wraps the handle in HandleEventArgs and raises HandleClaimed synchronously.
        /// </summary>
        internal virtual void OnHandleClaimed(Handle handle)
        {
            OnHandleClaimed(new HandleEventArgs(handle));
        }

        protected void OnHandleClaimed(HandleEventArgs args)
        {
            if (HandleClaimed != null)
            {
                HandleClaimed(this, args);
            }
        }

        #endregion

        #region Replace Method

        /// <summary>
        /// Overwrites or adds the slot entry directly. It takes no lock, raises no page events and
        /// creates the page if it is missing.
        /// </summary>
        public virtual void Replace(Handle handle)
        {
            GetHandlePage(handle.Page)[handle.Index] = handle;
        }

        #endregion

        #region Release Methods

        /// <summary>
        /// Removes the highlight, then removes any lock on this slot owned by the handle, and only
        /// then removes the handle from its page. Passing true for release keeps SetLockState from
        /// calling the handle's LockStateChanged.
        /// </summary>
        internal virtual void Release(Handle handle)
        {
            this.RemoveHighlight(handle);
            this.SetLockState(handle, LockStates.Unlocked, true, MenuPropertyAuthorTypes.System);
            Release(handle.Page, handle.Index);
        }

        /// <summary>
        /// A held entry at the same index is removed only when it is the very instance being
        /// released, so a handle from another page held at that slot stays held. PageEmpty is
        /// raised while handleLock is still held.
        /// </summary>
        public virtual void Release(int page, int index)
        {
            Handle itemToRelease = null;

            lock (handleLock)
            {
                if (GetHandlePage(page).TryGetValue(index, out itemToRelease))
                {
                    //Release held copy too!

                    Handle heldItem = null;
                    if (heldHandles.TryGetValue(index, out heldItem))
                    {
                        if (heldItem == itemToRelease)
                        {
                            heldHandles.Remove(index);
                            OnHeldHandleReleasedAsync(index);
                        }
                    }

                    GetHandlePage(page).Remove(index);

                    if (GetHandlePage(page).Count == 0)
                    {
                        OnPageEmpty();
                    }
                }
            }
        }

        #endregion

        #region NewPage event

        /// <summary>
        /// Called when a new page is inserted into the list ie when the first handle on a page is claimed.
        /// </summary>
        public event EventHandler NewPage;

        /// <summary>
        /// Publishes the new page list through OnPagesChanged before raising NewPage, so NewPage
        /// handlers see the updated PageInfo.
        /// </summary>
        protected void OnNewPage()
        {
            OnPagesChanged();

            if (NewPage != null)
            {
                NewPage(this, EventArgs.Empty);
            }
        }

        #endregion

        #region PageEmpty event

        /// <summary>
        /// Called when a page is emptied...
        /// </summary>
        public event EventHandler PageEmpty;

        /// <summary>
        /// Like OnNewPage, the page list is refreshed before PageEmpty is raised. The empty page's
        /// entry stays in the dictionary.
        /// </summary>
        protected void OnPageEmpty()
        {
            OnPagesChanged();

            if (PageEmpty != null)
            {
                PageEmpty(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Get Page Method

        /// <summary>
        /// Never returns null. Any index, negative ones included, gets a page from CreateNewPage on
        /// first use, and that page is kept.
        /// </summary>
        internal virtual HandleGroupPage GetHandlePage(int page)
        {
            HandleGroupPage p;

            lock (handleLock)
            {
                if (!this.Handles.TryGetValue(page, out p))
                {
                    p = CreateNewPage(page);
                    this.Handles[page] = p;
                }
            }
            return p;
        }

        /// <summary>
        /// Membership is judged by group name only, through Contains. The exception carries the
        /// handle's group name as its actual value.
        /// </summary>
        public virtual int GetHandlePageIndex(Handle handle)
        {
            if (!Contains(handle))
            {
                throw new ArgumentOutOfRangeException("handle", handle.Group, "The requested handle was not a part of this handle group");
            }

            return handle.Page;
        }

        /// <summary>
        /// Does not lock and does not create pages, so it can look up a page without adding an
        /// entry. Callers that need consistency call it inside handleLock.
        /// </summary>
        public virtual bool TryGetHandlePage(int pageIndex, out HandleGroupPage page)
        {
            return this.handles.TryGetValue(pageIndex, out page);
        }

        /// <summary>
        /// The hook subclasses override to supply their own page type. Every page it makes has
        /// PageWidth slots.
        /// </summary>
        protected virtual HandleGroupPage CreateNewPage(int page)
        {
            return new HandleGroupPage(page, PageWidth);
        }

        #endregion

        #region Item Indexers

        /// <summary>
        /// Locks are consulted only for non-negative pages, so during an unfold at page -1 they
        /// have no effect. Example: slot 3 is transparent-locked with handle A. Page 2 has handle B
        /// at slot 3, so the result is B. Page 5 has nothing at slot 3, so the result is A. A fully
        /// locked slot always returns its locked handle.
        /// </summary>
        public virtual Handle Item(int page, int index)
        {
            lock (handleLock)
            {
                Handle result = null;
                Handle transparentHandle = null;

                if (page >= 0)
                {
                    LockedHandleSlot lockedinfo;
                    if (this.TryGetLockedHandle(index, out lockedinfo))
                    {
                        switch (lockedinfo.LockState)
                        {
                            case LockStates.FullyLocked:
                                result = lockedinfo.Handle;
                                break;
                            case LockStates.TransparentLocked:
                                // this is dealt with later
                                transparentHandle = lockedinfo.Handle;
                                break;
                            default:
                                // nothing - let the full set of handle get through
                                break;
                        }
                    }
                }

                if (result == null)
                {
                    Handle found;
                    if (GetHandlePage(page).TryGetValue(index, out found))
                    {
                        result = found;
                    }
                    else
                    {
                        // The handle has a transparent locked handle in it
                        result = transparentHandle;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// A held handle at this slot wins over anything on the current page, including locks.
        /// </summary>
        public virtual Handle Item(int index)
        {
            Handle itemToReturn = null;
            
            lock(handleLock)
            {
                // Check if a handle is being held
                if (!heldHandles.TryGetValue(index, out itemToReturn))
                {
                    // Else grab the handle from the currently active page
                    itemToReturn = Item(Page, index);
                }
            }
            return itemToReturn;
        }

        #endregion

        #region Get Pages Method

        /// <summary>
        /// Returns a snapshot taken under the lock. It includes empty pages that were created by
        /// lookups.
        /// </summary>
        public virtual ReadOnlyCollection<HandleGroupPage> Pages
        {
            get
            {
                lock (handleLock)
                {
                    return new List<HandleGroupPage>(handles.Values).AsReadOnly();
                }
            }
        }

        #endregion

        #region Get All Handles Methods

        /// <summary>
        /// Returns all the handles in the group
        /// </summary>
        /// <returns></returns>
        public virtual List<Handle> AllHandles()
        {
            // A snapshot of every page entry, with no ordering guarantee. Held or locked handles
            // appear only through the pages they sit on.
            List<Handle> allHandles;

            lock (handleLock)
            {
                allHandles = new List<Handle>();

                foreach (int handlePageIndex in Handles.Keys)
                {
                    allHandles.AddRange(Handles[handlePageIndex].Values);
                }
            }
            return allHandles;
        }

        /// <summary>
        /// Matches on group name alone, so any handle naming this group counts, whether or not it
        /// was ever added.
        /// </summary>
        public virtual bool Contains(Handle handle)
        {
            return handle.Group == Name;
        }

        /// <summary>
        /// Returns all the handles on the group's current page
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<Handle> AllHandlesOnCurrentPage()
        {
            // Goes through Item(Page, index), so locked handles are included but held handles from
            // other pages are not. Slots at or beyond VisibleWidth are never visited.
            lock (handleLock)
            {
                List<Handle> allHandlesOnCurrentPage = new List<Handle>();

                for (int index = 0; index < VisibleWidth; index++)
                {
                    Handle handle = Item(Page, index);

                    if (handle != null)
                    {
                        allHandlesOnCurrentPage.Add(handle);
                    }
                }
                return allHandlesOnCurrentPage;
            }
        }

        #endregion

        #region Finding Handles

        /// <summary>
        /// The next index is one past the highest occupied slot, so gaps lower on a page are not
        /// reused. Example: with VisibleWidth 8 and slot 7 used on the current page 1, index 8 is
        /// too large, so the search moves to page 2, and if page 2 is empty the result is page 2,
        /// slot 0. Reaching MaxPages wraps to page 0 once. With MaxPages 0 or less, the first move
        /// also jumps to page 0 and the search then has no upper page bound. Each page it checks is
        /// created if missing.
        /// </summary>
        public HandleReference NextFreeHandle()
        {
            if (CurrentPage.Count == 0)
            {
                return new HandleReference(this, 0);
            }

            int nextPage = Page;
            int index = 0;

            bool retried = false;
            while (MaxPages <= 0 || nextPage < MaxPages)
            {
                index = GetMaxOccupiedIndex(nextPage) + 1;

                if (index < VisibleWidth) 
                    break;
                nextPage++;
                if (nextPage >= MaxPages && !retried)
                {
                    retried = true;
                    nextPage = 0;
                }
            };				

            return new HandleReference(Name, nextPage, index);
        }

        #endregion

        #region Titan Action/Property Implementation

        /// <summary>
        /// Replacing the provider disposes the previous one. Actions and properties already
        /// registered on it are not registered again here.
        /// </summary>
        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        /// <summary>
        /// Every name is prefixed with "Handles.&lt;Name&gt;.". DisplayIndex is registered with an
        /// initial value of 1, which matches the display index of page 0.
        /// </summary>
        public virtual void RegisterInterfaces()
        {
            Provider.RegisterAction("Handles." + Name + ".ChangePage", new IntHandler(this.ChangePage));

            Provider.RegisterAction("Handles." + Name + ".NextPage", new VoidHandler(this.NextPage));
            Provider.RegisterAction("Handles." + Name + ".PreviousPage", new VoidHandler(this.PreviousPage));

            Provider.RegisterProperty("Handles." + Name + ".Pages");
            Provider.RegisterProperty("Handles." + Name + ".Unfolded");
            Provider.RegisterProperty("Handles." + Name + ".CurrentUnfoldedItem");
            Provider.RegisterProperty("Handles." + Name + ".Page.Index");
            Provider.RegisterProperty("Handles." + Name + ".Page.Name");
            Provider.RegisterProperty("Handles." + Name + ".Page.DisplayName");
            Provider.RegisterProperty("Handles." + Name + ".Page.DisplayIndex", 1);
        }

        /// <summary>
        /// Publishes page 0's details whatever the current page is, then the unfold state and the
        /// page list.
        /// </summary>
        protected virtual void RefreshProperties()
        {
            PageProperties = 0;
            Provider.FirePropertyChangedEvents("Handles." + Name + ".Page.Index"); // Ensure feedback is always sent

            Provider.SetProperty("Handles." + Name + ".Unfolded", Unfolded);
            Provider.SetProperty("Handles." + Name + ".CurrentUnfoldedItem", unfoldItem);

            OnPagesChanged();
        }

        /// <summary>
        /// Set-only. It publishes the index, name, display name and display index for the given
        /// page and creates the page if missing. Folded pages show index + 1 and unfolded pages
        /// show the absolute index. Example: page 0 shows "1", and unfolded page -3 shows 3. When
        /// the page has no name, the display name falls back to that number.
        /// </summary>
        protected int PageProperties
        {
            set
            {
                HandleGroupPage page = GetHandlePage(value);

                int pageUiIndex;
                if (Unfolded)
                    pageUiIndex = Math.Abs(value);
                else
                    pageUiIndex = value + 1;

                Provider.SetProperty("Handles." + Name + ".Page.Index", value);
                Provider.SetProperty("Handles." + Name + ".Page.Name", page.Name);

                if (!String.IsNullOrEmpty(page.Name))
                {
                    Provider.SetProperty("Handles." + Name + ".Page.DisplayName", page.Name);
                }
                else
                {
                    Provider.SetProperty("Handles." + Name + ".Page.DisplayName", (pageUiIndex).ToString());
                }
                // Unlike the other page properties, the display index is set through
                // BeginSetProperty.
                Provider.BeginSetProperty("Handles." + Name + ".Page.DisplayIndex", pageUiIndex);
            }
        }

        #endregion

        #region Reset

        /// <summary>
        /// Swaps in new page, held and locked dictionaries rather than clearing the old ones. The
        /// page field keeps its value, while RefreshProperties publishes page 0.
        /// </summary>
        public virtual void Reset()
        {
            if (this.UnfoldItem != null)
            {
                this.UnfoldItem.Exit(); // Do this before clearing the handles, because the clearing may come first otherwise
            }

            lock (handleLock)
            {
                Handles = new Dictionary<int, HandleGroupPage>();
                heldHandles = new Dictionary<int, Handle>();
                this.LockedHandles = new Dictionary<int, LockedHandleSlot>();
            }
            RefreshProperties();
        }

        #endregion

        #region Interface Implementation

        public virtual void ChangePage(int index)
        {
            Page = index;
        }

        /// <summary>
        /// Wraps to page 0 after MaxPages - 1. Example: with MaxPages 4, page 3 goes to 0. With
        /// MaxPages 0 or less, any non-negative page goes to 0.
        /// </summary>
        public virtual void NextPage()
        {
            if (Page < MaxPages - 1)
            {
                Page++;
            }
            else
            {
                Page = 0;
            }
        }

        /// <summary>
        /// Wraps around. With MaxPages 4, page 0 goes to 3. With MaxPages 0 this stays on page 0.
        /// </summary>
        public virtual void PreviousPage()
        {
            if (Page > 0)
            {
                Page--;
            }
            else
            {
                Page = Math.Max(MaxPages - 1, 0);
            }
        }

        #endregion

        #region Page Names
        // page names are stored with the denormalized data within the handle group

        public void SetPageName(int index, string name)
        {
            // GetHandlePage never returns null, so the only check that can fail is whether the
            // name changed. An unchanged name raises nothing.
            HandleGroupPage page = GetHandlePage(index);
            if (page != null && page.Name != name)
            {
                page.Name = name;
                // The page's published name properties are updated only when the renamed page is
                // the current one. Here the display name comes from the page's ToString, not from
                // the numbering used in PageProperties.
                if (index == Page)
                {
                    Provider.SetProperty("Handles." + Name + ".Page.Name", page.Name);
                    Provider.SetProperty("Handles." + Name + ".Page.DisplayName", page.ToString());
                }

                OnPagesChanged();
                OnPageLegendChanged(index);
            }
        }

        public void SetPageName(string name)
        {
            SetPageName(Page, name);
        }

        #endregion

        #region Highlighting
        /// <summary>
        /// Only a change of value raises VacantHighlightChanged, so repeated calls to
        /// HighlightVacantHandles notify once.
        /// </summary>
        private bool highlighting = false;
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
            if (this.VacantHighlightChanged != null)
                this.VacantHighlightChanged(this, EventArgs.Empty);
        }

        public void HighlightVacantHandles()
        {
            this.HighlightingVacant = true;
        }

        public void StopHighlightingVacantHandles()
        {
            this.HighlightingVacant = false;
        }
        /// <summary>
        /// A handle is added only if it is neither already in the list nor already flagged as
        /// highlighted, so a handle highlighted elsewhere is left untouched.
        /// </summary>
        public void Highlight(Handle handle)
        {
            lock (handleLock)
            {
                if (!highlightedHandles.Contains(handle) && !handle.Highlighted)
                {
                    highlightedHandles.Add(handle);
                    handle.Highlighted = true;
                }
            }
        }

        /// <summary>
        /// The flag is cleared only for handles this group highlighted itself.
        /// </summary>
        public void RemoveHighlight(Handle handle)
        {
            lock (handleLock)
            {
                if (highlightedHandles.Remove(handle))
                {
                    handle.Highlighted = false;
                }
            }
        }

        /// <summary>
        /// Clears the flag on every handle in the list, then empties the list, all while holding
        /// handleLock.
        /// </summary>
        public void ClearHighlights()
        {
            lock (handleLock)
            {
                foreach (Handle handle in highlightedHandles)
                {
                    handle.Highlighted = false;
                }

                highlightedHandles.Clear();
            }
        }

        #endregion

        #region Saving and Loading

        /// <summary>
        /// Writes only the handles whose StoreOnTitan is false, page by page in dictionary order.
        /// No page index or page names are written here.
        /// </summary>
        protected virtual void SaveHandleGroupPagesContent(XmlWriter writer)
        {
            lock (handleLock)
            {
                foreach (HandleGroupPage page in Handles.Values)
                {
                    foreach (Handle handle in page.Values)
                    {
                        if (!handle.StoreOnTitan)
                        {
                            handle.Save(writer);
                        }
                    }
                }
            }
        }


        protected virtual void LoadHandleGroupPages(XmlNode node)
        {
            if (node == null || node.Name != XmlNodeName)
                throw new ObvolinLoadShowException("Attempt to load a HandleGroup from a node that isn't a handleGroup");

            XmlNode pageAttribute = node.SelectSingleNode("@page");
            if (pageAttribute != null)
            {
                Page = Int32.Parse(pageAttribute.Value);
            }
            else
            {
                Page = 0;
            }
        }

        protected virtual void LoadHandleGroupPagesContent(XmlNode node)
        {
            foreach (XmlNode handlePageNode in node.SelectNodes("handleGroupPage"))
            {
                XmlNode indexAttribute = handlePageNode.SelectSingleNode("@index");
                if (indexAttribute != null)
                {
                    int index = int.Parse(indexAttribute.Value);
                    XmlNode nameAttribute = handlePageNode.SelectSingleNode("@name");
                    SetPageName(index, nameAttribute.Value);
                }
            }

            PageProperties = Page;
            OnPagesChanged();
        }

        /// <summary>
        /// Only the action provider is released. Handles, pages and event subscribers are left as
        /// they are.
        /// </summary>
        public virtual void Dispose()
        {
            if (Provider != null)
            {
                Provider.Dispose();
            }
        }


        #endregion

        #region ISaveable Members

        public string XmlNodeName
        {
            get { return "handleGroup"; }
        }

        public virtual void Save(XmlWriter writer)
        {
            SaveHandleGroupPagesContent(writer);
        }

        /// <summary>
        /// The current page is set before page names are read, so the final PageProperties call in
        /// LoadHandleGroupPagesContent publishes the loaded name.
        /// </summary>
        public virtual void Load(XmlNode node)
        {
            LoadHandleGroupPages(node);
            LoadHandleGroupPagesContent(node);
        }

        #endregion

        #region Held Handles

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers share it with this group and with
        /// handleLock.
        /// </summary>
        internal virtual Dictionary<int, Handle> HeldHandles
        {
            get { return heldHandles; }
        }

        /// <summary>
        /// A snapshot of held handles that Item(Page, index) would not return at their own slot.
        /// Those are handles carried over from another page or hidden by a lock.
        /// </summary>
        public virtual Dictionary<int, Handle> HeldOverHandles
        {
            get
            {
                Dictionary<int, Handle> retval = new Dictionary<int, Handle>();

                lock (handleLock)
                {
                    foreach (KeyValuePair<int, Handle> kvp in HeldHandles)
                    {
                        if (IsHeldOver(Page, kvp.Value.Index))
                        {
                            retval.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                return retval;
            }
        }

        public virtual bool IsHeld(int index)
        {
            bool isHeld;

            lock (handleLock)
            {
                isHeld = heldHandles.ContainsKey(index);
            }
            return isHeld;
        }

        /// <summary>
        /// The indexer runs only after IsHeld returns true, because &amp;&amp; stops early.
        /// Example: handle H from page 0 is held at slot 2. If Item(3, 2) returns a different
        /// handle, H is held over on page 3.
        /// </summary>
        public virtual bool IsHeldOver(int page, int index)
        {
            bool heldOver;

            lock (handleLock)
            {
                heldOver = IsHeld(index) && !IsOnPage(heldHandles[index], page);
            }
            return heldOver;
        }

        /// <summary>
        /// Compares using ==. A null item returns true, because onPage also stays null.
        /// </summary>
        public bool IsOnPage(Handle item, int page)
        {
            Handle onPage = null;
            if (item != null)
            {
                onPage = Item(page, item.Index);
            }
            return onPage == item;
        }

        #endregion

        #region Matching Pages

        /// <summary>
        /// True only when both the group name and the page index match exactly.
        /// </summary>
        public virtual bool IsMatchingPage(string itemGroupName, int itemPage, int groupPage)
        {
            return itemGroupName == Name && itemPage == groupPage;
        }

        #endregion

        /// <summary>
        /// With MaxPages 0 or less the page count is unbounded, so any range passes. Otherwise it requires
        /// Page*PageWidth + firstHandle + width &lt;= PageWidth*MaxPages. Example: PageWidth 10,
        /// MaxPages 4, Page 1, firstHandle 5: width 25 ends at 16+24=40 and passes, while width 26
        /// ends at 41 and fails.
        /// </summary>
        public virtual bool CheckHandleGroupInRange(int firstHandle, int width)
        {
            bool rangeInBounds = true;

            // Negative input is rejected even when MaxPages allows any range.
            if (firstHandle < 0 || width < 0)
            {
                throw new ArgumentOutOfRangeException("firstHandle, width",
                                                      "Cannot accept a negative value for a handle index or handle range");
            }
            if (MaxPages <= 0)
            {
                rangeInBounds = true;
            }
            else
            {
                int allowableWidth = PageWidth*MaxPages;

                // +1 to account for offset, see Here!
                int startIndex = (firstHandle + 1) + (Page*PageWidth);

                if ((startIndex + (width - 1)) > allowableWidth) //Here!
                {
                    rangeInBounds = false;
                }
            }
            return rangeInBounds;
        }

        /// <summary>
        /// Each index is paired with the current page as given, with no range or vacancy check.
        /// </summary>
        public HandleReferenceList ConvertHandleReferences(List<int> handleList)
        {
            HandleReferenceList tempHandleRef = new HandleReferenceList();
            for (int iCount = 0; iCount < handleList.Count; iCount++)
            {
                //store the reference temporarily
                tempHandleRef.Add(new HandleReference(Name, Page, handleList[iCount]));
            }
            return tempHandleRef;
        }

        /// <summary>
        /// When the page count is bounded, positions run as one flat sequence across pages.
        /// Example: PageWidth 10, MaxPages 4, Page 1, firstHandle 8, width 4 yields flat 18 to 21,
        /// which gives (1,8), (1,9), (2,0), (2,1). When the count is unbounded, every reference
        /// stays on the current page with consecutive indices, even past PageWidth.
        /// </summary>
        public HandleReferenceList GetPagedHandleReferences(int firstHandle, int width)
        {
            #region range checking

            if (firstHandle < 0 || width < 0)
            {
                throw new ArgumentOutOfRangeException("firstHandle, width",
                                                      "Cannot accept a negative value for a handle index or handle range");
            }
            if (!CheckHandleGroupInRange(firstHandle, width))
            {
                // handle group out of range
                throw new ArgumentOutOfRangeException("width, firstHandle",
                                                      "Total number of handles requested exceeds the maximum handles defined by MaxPage and PageWidth");
            }

            #endregion

            HandleReferenceList tempHandleRef = new HandleReferenceList();
            int index = firstHandle; // index becomes the required handle index 

            if (MaxPages > 0)
            {
                index += Page*PageWidth; // to switch to flat pages
            }
            for (int searchCount = 0; searchCount < width; searchCount++)
            {
                int selectedPage = 0;
                int selectedIndex = 0;

                if (MaxPages > 0)
                {
                    selectedPage = index/PageWidth; // Floored integer division
                    selectedIndex = index%PageWidth;
                }
                else
                {
                    selectedPage = Page;
                    selectedIndex = index;
                }

                tempHandleRef.Add(new HandleReference(Name, selectedPage, selectedIndex));
                // goto next position index in the list
                index++; // become the required handle index in the list
            }
            return tempHandleRef;
        }

        /// <summary>
        /// Quietly does nothing when hold is disabled or the index is negative, and also when the
        /// same instance is already held. A different handle already held at that index throws
        /// ApplicationException. No change notification is raised when a handle is held.
        /// </summary>
        public virtual void HoldHandle(Handle item)
        {
            lock (handleLock)
            {
                if (HoldEnabled && item.Index >= 0)
                {
                    Handle alreadyHeld;
                    if (heldHandles.TryGetValue(item.Index, out alreadyHeld))
                    {
                        if (alreadyHeld == item)
                        {
                            return; // its already held! 
                        }
                        throw new ApplicationException("A handle is already held at this index. Only one item per group index may be held.");
                    }
                    heldHandles.Add(item.Index, item);
                }
            }
        }

        public virtual void ReleaseHeldHandle(Handle item)
        {
            ReleaseHeldHandle(item.Index);
        }

        /// <summary>
        /// Uses each handle's Page field, not the Item lookup HeldOverHandles uses. Reads
        /// HeldHandles without taking handleLock.
        /// </summary>
        public virtual IEnumerable<Handle> GetHeldOverHandles(int page)
        {
            List<Handle> overHandles = new List<Handle>();
            foreach (Handle handle in HeldHandles.Values)
            {
                if (handle.Page != page)
                    overHandles.Add(handle);
            }

            return overHandles;
        }

        /// <summary>
        /// An ILevelMatchHandle has IsMatched cleared before it is removed. The change notification
        /// runs on a worker thread, so subscribers may see it after this method returns.
        /// </summary>
        public virtual void ReleaseHeldHandle(int index)
        {
            lock (handleLock)
            {
                Handle item;
                if (heldHandles.TryGetValue(index, out item))
                {
                    if (item is ILevelMatchHandle)
                    {
                        (item as ILevelMatchHandle).IsMatched = false;
                    }
                    if (heldHandles.Remove(index))
                    {
                        this.OnHeldHandleReleasedAsync(index);
                    }
                }
            }
        }

        #region Locked Handles
        /// <summary>
        /// Raised from a worker thread when a held handle is released, and on the caller's thread
        /// when a lock changes.
        /// </summary>
        public event EventHandler<EventArgs<int>> HeldOrLockedHandleChanged;

        protected void OnHeldHandleReleasedAsync(int index)
        {
            //avoding deadlock generated by userinterfaceupdatescheduler when HeldOrLockedHandle is called and vise versa by running the notification on a new thread.
            IntHandler del = new IntHandler(this.OnHeldOrLockedHandleChanged);
            if (this.HeldOrLockedHandleChanged != null)
                del.BeginInvoke(index, null, null);
        }

        /// <summary>
        /// Exceptions thrown by subscribers are logged and not rethrown, on both the worker-thread
        /// path and the direct path.
        /// </summary>
        protected void OnHeldOrLockedHandleChanged(int index)
        {
            try
            {
                if (this.HeldOrLockedHandleChanged != null)
                    this.HeldOrLockedHandleChanged(this, new EventArgs<int>(index));
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// An immutable pairing of handle and lock state. Changing a lock replaces the whole slot
        /// entry.
        /// </summary>
        internal class LockedHandleSlot
        {
            private readonly Handle handle;
            private readonly LockStates lockState;
            public LockedHandleSlot(Handle handle, LockStates state)
            {
                this.handle = handle;
                this.lockState = state;
            }

            public Handle Handle
            {
                get { return this.handle; }
            }

            public LockStates LockState
            {
                get { return this.lockState; }
            }
        }

        /// <summary>
        /// In Item, FullyLocked overrides the page contents at its slot, while TransparentLocked
        /// fills the slot only when the page has no entry there.
        /// </summary>
        public enum LockStates
        {
            Unlocked = 0,
            TransparentLocked = 1,
            FullyLocked = 2
        }

        internal Dictionary<int, LockedHandleSlot> LockedHandles
        {
            get { return lockedHandles; }
            set { lockedHandles = value; }
        }

        /// <summary>
        /// True for a lock in either state, whichever handle owns it.
        /// </summary>
        public bool IsLocked(int index)
        {
            bool isLocked;
            lock (handleLock)
            {
                isLocked = this.LockedHandles.ContainsKey(index);
            }

            return isLocked;
        }

        /// <summary>
        /// Takes no lock of its own. Item calls it while already holding handleLock.
        /// </summary>
        internal virtual bool TryGetLockedHandle(int index, out LockedHandleSlot lockInfo)
        {
            return this.LockedHandles.TryGetValue(index, out lockInfo);
        }

        /// <summary>
        /// Returns at once when the handle's current state already equals the requested one.
        /// Unlocking removes the slot's entry only if HandleComparer judges the locked handle equal
        /// to this one. Locking overwrites the slot, even if another handle held that lock. Changes
        /// are announced synchronously, and the handle's LockStateChanged is skipped when release
        /// is true.
        /// </summary>
        public virtual void SetLockState(Handle handle, LockStates state, bool release,
                                         MenuPropertyAuthorTypes author = MenuPropertyAuthorTypes.System)
        {
            LockStates oldState = this.GetLockState(handle);
            if (oldState != state)
            {
                bool changed = false;
                switch (state)
                {
                    case LockStates.Unlocked:
                        lock (this.handleLock)
                        {
                            LockedHandleSlot slot;
                            if (this.LockedHandles.TryGetValue(handle.Index, out slot) &&
                                HandleComparer.HandlesAreEqual(slot.Handle, handle))
                            {
                                this.LockedHandles.Remove(handle.Index);
                                changed = true;
                            }
                        }
                        break;
                    case LockStates.TransparentLocked:
                    case LockStates.FullyLocked:
                        LockedHandleSlot newSlot = new LockedHandleSlot(handle, state);
                        lock (this.handleLock)
                        {
                            this.LockedHandles[handle.Index] = newSlot;
                        }
                        changed = true;
                        break;
                    default:
                        throw new ObvolinExpertPanelException("Unimplemented lock state");
                }

                if (changed)
                {
                    this.OnHeldOrLockedHandleChanged(handle.Index);
                    if (!release) // this is put in so that we don't generate feedback for any changes made by the library when a handle is released
                        handle.LockStateChanged(author);
                }
            }
        }

        /// <summary>
        /// Reports Unlocked when the slot has no lock and also when another handle owns the lock,
        /// so a lock is always tied to a specific handle.
        /// </summary>
        internal LockStates GetLockState(Handle handle)
        {
            lock (this.handleLock)
            {
                LockedHandleSlot slot;
                if (this.LockedHandles.TryGetValue(handle.Index, out slot))
                {
                    if (HandleComparer.HandlesAreEqual(slot.Handle, handle))
                    {
                        return slot.LockState;
                    }
                    else
                    {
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

        #region Handle Pages

        /// <summary>
        /// Rebuilds PageInfo and the published Pages property before raising PagesChanged, so
        /// subscribers read current data.
        /// </summary>
        protected virtual void OnPagesChanged()
        {
            this.UpdateHandlePagesInfo();
            if (PagesChanged != null)
            {
                PagesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds the map under the lock, including empty pages, and publishes it after releasing
        /// the lock. Each entry holds the page index and its name as the legend.
        /// </summary>
        public virtual void UpdateHandlePagesInfo()
        {
            Dictionary<int, HandleGroupPageInfo> handlePages = new Dictionary<int, HandleGroupPageInfo>();
            lock (handleLock)
            {
                foreach (KeyValuePair<int, HandleGroupPage> pair in Handles)
                {
                    HandleGroupPageInfo info = new HandleGroupPageInfo();
                    info.PageIndex = pair.Key;
                    info.PageLegend = pair.Value.Name;
                    handlePages.Add(pair.Key, info);
                }
            }
            Provider.SetProperty("Handles." + Name + ".Pages", handlePages);
            this.PageInfo = handlePages;
        }

        /// <summary>
        /// Stays null until the first OnPagesChanged. The public constructor triggers that through
        /// RefreshProperties.
        /// </summary>
        public Dictionary<int, HandleGroupPageInfo> PageInfo { get; protected set; } // Dictionary of all the pages allocated already
        #endregion

        #region Handles Status

        # region GetMaxOccupiedIndex

        public int GetMaxOccupiedIndex()
        {
            return GetMaxOccupiedIndex(Page);
        }

        /// <summary>
        /// Returns -1 for a page with no entries, so adding one always gives the next free slot.
        /// Pages that are missing get created.
        /// </summary>
        public int GetMaxOccupiedIndex(int page)
        {
            lock (handleLock)
            {
                ICollection<int> indices = GetHandlePage(page).Keys;
                return indices.Count > 0
                           ? Algorithms.Maximum(indices)
                           : -1;
            }
        }

        #endregion

        #region GetMaxOccupiedPage

        /// <summary>
        /// Pages with no handles and negative pages are never counted, so 0 is returned both when
        /// only page 0 has handles and when no page has any.
        /// </summary>
        public virtual int GetMaxOccupiedPage()
        {
            lock (handleLock)
            {
                int maxPageNumber = 0;

                foreach (HandleGroupPage handlePage in handles.Values)
                {
                    if (handlePage.Count > 0 && handlePage.Index > maxPageNumber)
                    {
                        maxPageNumber = handlePage.Index;
                    }
                }
                return maxPageNumber;
            }
        }

        #endregion

        #endregion

        #region Page Numbering Convention

        public enum PageNameFormat
        {
            IndexLabelOnly,
            LegendOnly,
            LegendIfSetLabelOtherwise,
            LabelAndLegend
        }

        /// <summary>
        /// Affects only GetLabelForPageIndex. The display index in PageProperties always adds 1 for
        /// folded pages.
        /// </summary>
        public bool ZeroBasedPages { get; set; }

        /// <summary>
        /// Uses TryGetHandlePage, so asking about a page that was never used creates nothing and
        /// gives an empty legend.
        /// </summary>
        public virtual string GetPageName(int page, PageNameFormat format)
        {
            string pageName;
            HandleGroupPage pageInfo;
            if (TryGetHandlePage(page, out pageInfo))
                pageName = pageInfo.Name;
            else
                pageName = String.Empty;

            return this.FormatPageName(format, page, pageName);
        }

        /// <summary>
        /// Example with ZeroBasedPages false, page 2 and legend "Intro": IndexLabelOnly gives "3",
        /// LegendOnly gives "Intro", and LabelAndLegend gives "3 'Intro'". With no legend, the two
        /// fallback formats give "3".
        /// </summary>
        protected string FormatPageName(PageNameFormat format, int page, string pageName)
        {
            switch (format)
            {
                case PageNameFormat.IndexLabelOnly:
                    return GetLabelForPageIndex(page);

                case PageNameFormat.LegendOnly:
                    return pageName;

                case PageNameFormat.LegendIfSetLabelOtherwise:
                    if (!String.IsNullOrEmpty(pageName))
                        return pageName;
                    else
                        return GetLabelForPageIndex(page);

                case PageNameFormat.LabelAndLegend:
                    if (!String.IsNullOrEmpty(pageName))
                        return String.Format("{0} '{1}'", GetLabelForPageIndex(page), pageName);
                    else
                        return GetLabelForPageIndex(page);

                default:
                    throw new NotImplementedException("Unknown Page format type");
            }
        }

        /// <summary>
        /// Throws when the handle names another group. Otherwise it formats the page stored on the
        /// handle.
        /// </summary>
        public virtual string GetPageName(Handle handle, PageNameFormat format)
        {
            if (handle.Group != Name)
            {
                throw new ArgumentException("Can't get page details for a group that is not this one");
            }

            return this.GetPageName(handle.Page, format);
        }

        /// <summary>
        /// Example: page 4 is labelled "5" normally and "4" when ZeroBasedPages is true.
        /// </summary>
        public virtual string GetLabelForPageIndex(int page)
        {
            return (page + (this.ZeroBasedPages ? 0 : 1)).ToString();
        }

        #endregion

        #region CanStoreInSystem
        /// <summary>
        /// Always true here. Subclasses can override it.
        /// </summary>
        public virtual bool StoreOnTitan
        {
            get { return true; }
        }

        public virtual bool AllowInSystem
        {
            get;
            set;
        }
        #endregion

    }
}
