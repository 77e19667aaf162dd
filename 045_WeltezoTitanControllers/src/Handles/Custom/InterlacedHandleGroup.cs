/*
 * Presents several child handle groups as one paged group by interlacing their pages: with N
 * children, interlaced page p is page p / N of child p % N. Most page-based calls translate the
 * page this way and delegate to that child. Hold, lock and vacancy checks look across all children
 * at the same handle index, so an index is held at most once over the whole group. A handle may
 * name this group with an interlaced page, or a child with that child's own page; Add rewrites the
 * first kind into the second. Child events are re-raised from this group.
 */
using Weltezo.Menus.Property;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class InterlacedHandleGroup : HandleGroup
    {
        /// <summary>
        /// Fixed at construction. Its order decides each child's place in the interlacing, so
        /// reordering would move every page.
        /// </summary>
        private readonly ReadOnlyCollection<HandleGroup> groups;

        public bool Hidden { get; set; }

        public ReadOnlyCollection<HandleGroup> Groups => groups;

        /// <summary>
        /// Reads true when any child allows it; setting writes the same value to every child.
        /// </summary>
        public override bool AllowInSystem
        {
            get
            {
                return groups.Any((HandleGroup g) => g.AllowInSystem);
            }
            set
            {
                foreach (HandleGroup group in groups)
                {
                    group.AllowInSystem = value;
                }
            }
        }

        public InterlacedHandleGroup(string name, int pageWidth, int maximumPages, params HandleGroup[] interlacedGroups)
        {
            // Copies the argument array, so later changes to the caller's array do not alter the
            // children.
            List<HandleGroup> enumerable = new List<HandleGroup>(interlacedGroups);
            groups = enumerable.AsReadOnly();
            foreach (HandleGroup group in Groups)
            {
                // Any child page change rebuilds the merged page list published for this group.
                group.PagesChanged += group_Changed;
                group.PageLegendChanged += group_PageLegendChanged;
                group.HeldOrLockedHandleChanged += delegate (object sender, EventArgs<int> e)
                {
                    OnHeldOrLockedHandleChanged(e.Data);
                };
                group.HandleClaimed += childGroup_HandleClaimed;
                group.HandleReleased += childGroup_HandleReleased;
            }
            // Name must be set before RegisterInterfaces, whose overrides build action and
            // property paths from it.
            this.name = name;
            this.pageWidth = pageWidth;
            this.maxPages = maximumPages;
            RegisterInterfaces();
            RefreshProperties();
        }

        protected override void RefreshProperties()
        {
            base.RefreshProperties();
        }

        /// <summary>
        /// Unless Hidden, the claimed handle is relabelled with this group's Name so it shows as
        /// part of the interlaced group. The event is re-raised either way.
        /// </summary>
        private void childGroup_HandleClaimed(object sender, HandleEventArgs e)
        {
            Handle handle = e.Handle;
            if (handle != null && !Hidden)
            {
                lock (handleLock)
                {
                    handle.GroupName = Name;
                }
            }
            OnHandleClaimed(e);
        }

        private void childGroup_HandleReleased(object sender, HandleEventArgs e)
        {
            OnHandleReleased(e);
        }

        /// <summary>
        /// Routes to the child that owns the handle; GetGroup throws if no child does.
        /// </summary>
        internal override void OnHandleClaimed(Handle handle)
        {
            GetGroup(handle).OnHandleClaimed(handle);
        }

        internal override void OnHandleReleased(Handle handle)
        {
            GetGroup(handle).OnHandleReleased(handle);
        }

        private void group_Changed(object sender, EventArgs e)
        {
            UpdateHandlePagesInfo();
        }

        /// <summary>
        /// The event data is compared with the current page's offset inside its child. With three
        /// children on page 7 the offset is 2, so a legend change at child page 2 refreshes the
        /// page properties.
        /// </summary>
        public void group_PageLegendChanged(object sender, EventArgs<int> e)
        {
            if (PageToGroupOffset(Page) == e.Data)
            {
                UpdatePageProperties();
            }
        }

        /// <summary>
        /// Gives the child position for an interlaced page. With three children, page 7 gives 7 % 3
        /// = 1. A negative page uses its absolute value minus one, so page -4 gives (4 - 1) % 3 =
        /// 0.
        /// </summary>
        protected int PageToGroupIndex(int page)
        {
            return (Math.Abs(page) - ((page < 0) ? 1 : 0)) % Groups.Count;
        }

        /// <summary>
        /// Gives the page number inside the chosen child. With three children, page 7 gives 7 / 3 =
        /// 2. For a negative page one is subtracted before the truncating division, so page -4
        /// gives -5 / 3 = -1.
        /// </summary>
        protected int PageToGroupOffset(int page)
        {
            if (page >= 0)
            {
                return page / Groups.Count;
            }
            return (page - 1) / Groups.Count;
        }

        /// <summary>
        /// Reverses the two mappings for non-negative pages: page 2 of child 1 among three children
        /// gives 2 * 3 + 1 = 7. With groupIndex below the child count, distinct pairs give distinct
        /// results.
        /// </summary>
        protected int PageToInterlacedIndex(int groupIndex, int pageIndex)
        {
            return pageIndex * Groups.Count + groupIndex;
        }

        /// <summary>
        /// True for a handle addressed to this group by name, or for any handle that a child
        /// reports as its own.
        /// </summary>
        public override bool Contains(Handle handle)
        {
            if (handle.Group == Name)
            {
                return true;
            }
            foreach (HandleGroup group in Groups)
            {
                if (group.Contains(handle))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A handle addressed to this group already carries an interlaced page and is returned
        /// unchanged. A handle addressed to a child has its page converted, e.g. page 2 of the
        /// second of three children becomes 7. Throws for a handle outside the group.
        /// </summary>
        public override int GetHandlePageIndex(Handle handle)
        {
            if (!Contains(handle))
            {
                throw new ArgumentOutOfRangeException("handle", handle.Group, "The requested handle was not a part of this interlaced handle group");
            }
            HandleGroup @group = GetGroup(handle);
            if (handle.Group == Name)
            {
                return handle.Page;
            }
            return PageToInterlacedIndex(@group, handle.Page);
        }

        private int PageToInterlacedIndex(HandleGroup childGroup, int childGroupPage)
        {
            int groupIndex = Groups.IndexOf(childGroup);
            return PageToInterlacedIndex(groupIndex, childGroupPage);
        }

        /// <summary>
        /// Splits an interlaced page into its child and that child's page, e.g. page 7 of three
        /// children gives the second child and page 2.
        /// </summary>
        public void GetSourceGroupAndIndexForPage(int page, out HandleGroup sourceGroup, out int sourcePageIndex)
        {
            sourceGroup = GetGroup(page);
            sourcePageIndex = PageToGroupOffset(page);
        }

        protected HandleGroup GetGroup(int page)
        {
            return Groups[PageToGroupIndex(page)];
        }

        /// <summary>
        /// A handle addressed to this group is routed by its page. Otherwise the child is found by
        /// group name, and an unknown name throws.
        /// </summary>
        protected HandleGroup GetGroup(Handle handle)
        {
            if (handle.Group == Name)
            {
                return GetGroup(handle.Page);
            }
            foreach (HandleGroup group in Groups)
            {
                if (group.Name == handle.Group)
                {
                    return group;
                }
            }
            throw new ArgumentOutOfRangeException("Operation on a handle that is not owned by this handle group");
        }

        /// <summary>
        /// An item addressed to this group matches only the exact interlaced page; its page and
        /// group name are then translated into child terms. The child that owns groupPage decides,
        /// using groupPage's offset.
        /// </summary>
        public override bool IsMatchingPage(string itemGroupName, int itemPage, int groupPage)
        {
            HandleGroup handleGroup = GetGroup(groupPage);
            if (itemGroupName == Name)
            {
                if (itemPage != groupPage)
                {
                    return false;
                }
                itemPage = PageToGroupOffset(itemPage);
                itemGroupName = handleGroup.Name;
            }
            return handleGroup.IsMatchingPage(itemGroupName, itemPage, PageToGroupOffset(groupPage));
        }

        internal override HandleGroupPage GetHandlePage(int page)
        {
            return GetGroup(page).GetHandlePage(PageToGroupOffset(page));
        }

        public override bool TryGetHandlePage(int pageIndex, out HandleGroupPage page)
        {
            return GetGroup(pageIndex).TryGetHandlePage(PageToGroupOffset(pageIndex), out page);
        }

        /// <summary>
        /// After the base adds the handle, one addressed to this group is rewritten to point at its
        /// child. With three children, page 7 becomes child 1's name and page 2, and GroupName
        /// takes DisplayName, or Name when that is empty.
        /// </summary>
        internal override void Add(Handle handle)
        {
            base.Add(handle);
            lock (handleLock)
            {
                if (handle.Group == Name)
                {
                    HandleGroup group = GetGroup(handle.Page);
                    if (handle != null)
                    {
                        handle.Group = group.Name;
                        handle.GroupName = (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName);
                        handle.Page = PageToGroupOffset(handle.Page);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only handles addressed to this group. The location names the child, the child's
        /// page and the unchanged index.
        /// </summary>
        internal override Acw.Titan.Handles.AcwHandleLocation GetAcwHandleLocationInGroup(Handle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("Parameter handle was null when trying to return an AcwHandleLocation in an InterlacedHandleGroup.");
            }
            if (handle.Group == Name)
            {
                return new Acw.Titan.Handles.AcwHandleLocation(GetGroup(handle.Page).Name, PageToGroupOffset(handle.Page), handle.Index);
            }
            throw new ArgumentOutOfRangeException("handle", "The handle.Group parameter was not the same as this InterlacedHandleGroup's Name property.");
        }

        /// <summary>
        /// Collects only what the children return, in child order.
        /// </summary>
        public override List<Handle> AllHandles()
        {
            List<Handle> list = new List<Handle>();
            foreach (HandleGroup group in Groups)
            {
                list.AddRange(group.AllHandles());
            }
            return list;
        }

        /// <summary>
        /// Built fresh on each read. If two children hold a handle at the same index, the later
        /// child in the list wins.
        /// </summary>
        internal override Dictionary<int, Handle> HeldHandles
        {
            get
            {
                Dictionary<int, Handle> dictionary = new Dictionary<int, Handle>();
                foreach (HandleGroup group in Groups)
                {
                    foreach (KeyValuePair<int, Handle> heldHandle in group.HeldHandles)
                    {
                        dictionary[heldHandle.Key] = heldHandle.Value;
                    }
                }
                return dictionary;
            }
        }

        public override bool IsHeld(int index)
        {
            foreach (HandleGroup group in Groups)
            {
                if (group.IsHeld(index))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the page's own child holds a handle at this index other than the one on the
        /// page, or when another child holds the index. A hold in another child is ignored only if
        /// it is transparently locked and the page has nothing assigned there, or fully locked on
        /// the very handle it holds.
        /// </summary>
        public override bool IsHeldOver(int page, int index)
        {
            lock (handleLock)
            {
                HandleGroup group = GetGroup(page);
                if (group.IsHeld(index))
                {
                    Handle handle = Item(page, index, false);
                    Handle heldHandle = group.HeldHandles[index];
                    if (handle != heldHandle)
                    {
                        return true;
                    }
                }
                foreach (HandleGroup otherGroup in Groups)
                {
                    if (!(otherGroup == group) && otherGroup.IsHeld(index))
                    {
                        // With no lock record, a hold in another child always counts as held over.
                        if (otherGroup.TryGetLockedHandle(index, out HandleGroup.LockedHandleSlot lockInfo))
                        {
                            switch (lockInfo.LockState)
                            {
                                case HandleGroup.LockStates.TransparentLocked:
                                    if (!GetHandlePage(page).HandleAssignedAt(index))
                                    {
                                        continue;
                                    }
                                    break;
                                case HandleGroup.LockStates.FullyLocked:
                                    if (lockInfo.Handle == otherGroup.HeldHandles[index])
                                    {
                                        continue;
                                    }
                                    break;
                            }
                        }
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Scans every child for a hold at the same index. The same handle already held makes this
        /// a no-op, and a different one throws ApplicationException. Only when no child holds the
        /// index is the handle held in its own child.
        /// </summary>
        public override void HoldHandle(Handle item)
        {
            foreach (HandleGroup group in Groups)
            {
                lock (handleLock)
                {
                    if (group.HeldHandles.TryGetValue(item.Index, out Handle value))
                    {
                        if (value == item)
                        {
                            return;
                        }
                        throw new ApplicationException("A handle is already held at this index. Only one item per group index may be held.");
                    }
                }
            }
            GetGroup(item).HoldHandle(item);
        }

        /// <summary>
        /// A held handle at this index in any child takes priority, with the first child in order
        /// winning; otherwise the base lookup is used.
        /// </summary>
        public override Handle Item(int index)
        {
            Handle value = null;
            foreach (HandleGroup group in Groups)
            {
                if (group.HeldHandles.TryGetValue(index, out value))
                {
                    return value;
                }
            }
            return base.Item(index);
        }

        /// <summary>
        /// Holds and locks at the index are checked across all children unless the matching ignore
        /// flag is set, and any hit means not vacant. Otherwise the page's child decides, using its
        /// own page number.
        /// </summary>
        public override bool Vacant(int page, int index, bool ignoreHeldHandles, bool ignoreLockedHandles)
        {
            if (!ignoreHeldHandles || !ignoreLockedHandles)
            {
                foreach (HandleGroup group in Groups)
                {
                    if ((!ignoreHeldHandles && group.IsHeld(index)) || (!ignoreLockedHandles && group.IsLocked(index)))
                    {
                        return false;
                    }
                }
            }
            return GetGroup(page).Vacant(PageToGroupOffset(page), index, ignoreHeldHandles, ignoreLockedHandles);
        }

        public override void ReleaseHeldHandle(Handle item)
        {
            GetGroup(item).ReleaseHeldHandle(item);
        }

        /// <summary>
        /// Releases the hold at this index in every child, since a hold may sit in any of them.
        /// </summary>
        public override void ReleaseHeldHandle(int index)
        {
            foreach (HandleGroup group in Groups)
            {
                group.ReleaseHeldHandle(index);
            }
        }

        public override void SetLockState(Handle handle, HandleGroup.LockStates state, bool release, MenuPropertyAuthorTypes author = MenuPropertyAuthorTypes.User)
        {
            GetGroup(handle).SetLockState(handle, state, release, author);
        }

        /// <summary>
        /// Returns the lock at the index from the first child that has one, in child order;
        /// lockInfo is null when none is found.
        /// </summary>
        internal override bool TryGetLockedHandle(int index, out HandleGroup.LockedHandleSlot lockInfo)
        {
            foreach (HandleGroup group in Groups)
            {
                if (group.TryGetLockedHandle(index, out lockInfo))
                {
                    return true;
                }
            }
            lockInfo = null;
            return false;
        }

        /// <summary>
        /// Children are reset before this group's own state.
        /// </summary>
        public override void Reset()
        {
            foreach (HandleGroup group in Groups)
            {
                group.Reset();
            }
            base.Reset();
        }

        public override void Release(int page, int index)
        {
            lock (handleLock)
            {
                Groups[PageToGroupIndex(page)].Release(PageToGroupOffset(page), index);
            }
        }

        /// <summary>
        /// A null handle is ignored. A handle addressed to this group is released by the base, and
        /// any other by its owning child.
        /// </summary>
        internal override void Release(Handle handle)
        {
            if (handle != null)
            {
                lock (handleLock)
                {
                    if (handle.Group == Name)
                    {
                        base.Release(handle);
                    }
                    else
                    {
                        GetGroup(handle).Release(handle);
                    }
                }
            }
        }

        public override void Save(XmlWriter writer)
        {
        }

        public override void Load(XmlNode node)
        {
            base.LoadHandleGroupPages(node);
        }

        /// <summary>
        /// Publishes every child page under its interlaced index with its legend, e.g. child 1's
        /// page 2 of three children appears as page 7. groupIndex counts in the same order as
        /// Groups, which the mapping depends on, and keys cannot collide because each child and
        /// page pair maps to its own index.
        /// </summary>
        public override void UpdateHandlePagesInfo()
        {
            Dictionary<int, HandleGroupPageInfo> pagesInfo = new Dictionary<int, HandleGroupPageInfo>();
            int groupIndex = 0;
            foreach (HandleGroup group in Groups)
            {
                foreach (HandleGroupPage page in group.Pages)
                {
                    HandleGroupPageInfo handleGroupPageInfo = new HandleGroupPageInfo();
                    handleGroupPageInfo.PageIndex = PageToInterlacedIndex(groupIndex, page.Index);
                    handleGroupPageInfo.PageLegend = page.Name;
                    pagesInfo.Add(PageToInterlacedIndex(groupIndex, page.Index), handleGroupPageInfo);
                }
                groupIndex++;
            }
            Provider.SetProperty($"Handles.{Name}.Pages", pagesInfo);
        }

        /// <summary>
        /// Takes the legend from the child page behind the handle's interlaced page, with an empty
        /// name as fallback, but formats it with the interlaced page index.
        /// </summary>
        public override string GetPageName(Handle handle, PageNameFormat format)
        {
            HandleGroup group = GetGroup(handle);
            int handlePageIndex = GetHandlePageIndex(handle);
            int pageIndex = PageToGroupOffset(handlePageIndex);
            HandleGroupPage page;
            string name = group.TryGetHandlePage(pageIndex, out page) ? page.Name : string.Empty;
            return FormatPageName(format, handlePageIndex, name);
        }

        /// <summary>
        /// Converts each child's highest page to interlaced terms and keeps the largest. The result
        /// starts at 0, so it never goes negative.
        /// </summary>
        public override int GetMaxOccupiedPage()
        {
            int result = 0;
            foreach (HandleGroup group in Groups)
            {
                int maxOccupiedPage = group.GetMaxOccupiedPage();
                maxOccupiedPage = PageToInterlacedIndex(group, maxOccupiedPage);
                if (maxOccupiedPage > result)
                {
                    result = maxOccupiedPage;
                }
            }
            return result;
        }
    }
}
