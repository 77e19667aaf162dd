/*
 * Presents several child HandleGroups as one group whose pages are interleaved. With N children,
 * interlaced page p belongs to child p mod N at child page p / N; for example, with 3 children,
 * page 7 is child 1, page 2. Most operations translate a page or handle to the owning child and
 * delegate to it. Handles added under this group's name are rewritten to address the child
 * directly. Held and locked state is combined across all children, because one index slot is
 * shared by every interlaced page. Child events are subscribed to in the constructor so that page
 * info and claims propagate up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class InterlacedHandleGroup : HandleGroup
	{
		/// <summary>
		/// Fixed at construction from the params array; the child order defines the interleaving.
		/// </summary>
		private ReadOnlyCollection<HandleGroup> groups;

		public InterlacedHandleGroup(string name, int pageWidth, int maximumPages, params HandleGroup[] interlacedGroups)
		{
			var groupList = new List<HandleGroup>(interlacedGroups);
			groups = groupList.AsReadOnly();

			foreach (HandleGroup group in Groups)
			{
				// Any change in a child's pages rebuilds the combined page map published to
				// Provider.
				group.PagesChanged += new EventHandler(group_Changed);
				// The event data is a page offset within the child.
				group.PageLegendChanged += new EventHandler<EventArgs<int>>(group_PageLegendChanged);
				group.HeldOrLockedHandleChanged += (sender, e) => OnHeldOrLockedHandleChanged(e.Data);
				group.HandleClaimed += childGroup_HandleClaimed;
			}

			this.name = name;
			this.pageWidth = pageWidth;
			this.maxPages = maximumPages;

			RegisterInterfaces();
			RefreshProperties();
		}

		#region Overriding

		protected override void RefreshProperties()
		{
			base.RefreshProperties();
		}

		public bool Hidden { get; set; }

		/// <summary>
		/// Unless Hidden, relabels the claimed handle with this group's Name under handleLock, then
		/// raises this group's own claimed event.
		/// </summary>
		void childGroup_HandleClaimed(object sender, HandleEventArgs e)
		{
			Handle handle = e.Handle;

			if (handle != null && !Hidden)
			{
				lock (this.handleLock)
				{
					handle.GroupName = Name;
				}
			}

			OnHandleClaimed(e);
		}

		// For interlaced groups, claimed handles get handled in the child groups.
		// To make this happen, we override this method to redirect the calls to
		// the child groups.
		internal override void OnHandleClaimed(Handle handle)
		{
			// GetGroup throws ArgumentOutOfRangeException if the handle belongs to no child and is
			// not named for this group.
			var group = GetGroup(handle);
			group.OnHandleClaimed(handle);
		}

		void group_Changed(object sender, EventArgs e) { UpdateHandlePagesInfo(); }

		public void group_PageLegendChanged(object sender, EventArgs<int> e)
		{
			// Only the offset is compared, so a legend change at that offset in any child
			// refreshes the current page's properties.
			if (PageToGroupOffset(Page) == e.Data)
			{
				PageProperties = Page;
			}
		}

		public ReadOnlyCollection<HandleGroup> Groups { get { return groups; } }

		/// <summary>
		/// Negative pages are shifted by one before the modulo. For example, with 3 children, page
		/// -4 gives (4 - 1) % 3 = 0. With no children, this and PageToGroupOffset divide by zero.
		/// </summary>
		protected int PageToGroupIndex(int page) { return (Math.Abs(page) - (page < 0 ? 1 : 0)) % Groups.Count; }
		protected int PageToGroupOffset(int page)
		{
			if (page < 0)
			{
				// C# integer division truncates toward zero. With 3 children, page -4 gives (-5) /
				// 3 = -1, and page 7 gives 7 / 3 = 2.
				return (page - 1) / Groups.Count;
			}

			return page / Groups.Count;
		}
		/// <summary>
		/// Inverse of the mapping for non-negative pages: child 1, page 2, with 3 children gives 2
		/// * 3 + 1 = 7.
		/// </summary>
		protected int PageToInterlacedIndex(int groupIndex, int pageIndex) { return pageIndex * Groups.Count + groupIndex; }

		public override bool Contains(Handle handle)
		{
			// Avoiding any problems that might occur from redirecting from a group handle back to ourselves.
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

		public override int GetHandlePageIndex(Handle handle)
		{
			// Handles still addressed to this group keep their interlaced page as is; handles of a
			// child have their child page mapped back to an interlaced index.
			if (!Contains(handle))
			{
				throw new ArgumentOutOfRangeException("handle", handle.Group, "The requested handle was not a part of this interlaced handle group");
			}

			HandleGroup group = GetGroup(handle);
			if (handle.Group == Name)
			{
				return handle.Page;
			}

			return PageToInterlacedIndex(group, handle.Page);
		}

		private int PageToInterlacedIndex(HandleGroup childGroup, int childGroupPage)
		{
			var index = Groups.IndexOf(childGroup);
			return PageToInterlacedIndex(index, childGroupPage);
		}

		public void GetSourceGroupAndIndexForPage(int page, out HandleGroup sourceGroup, out int sourcePageIndex)
		{
			sourceGroup = GetGroup(page);
			sourcePageIndex = PageToGroupOffset(page);
		}

		protected HandleGroup GetGroup(int page) { return Groups[PageToGroupIndex(page)]; }
		protected HandleGroup GetGroup(Handle handle)
		{
			// A handle that still names this group is resolved by its interlaced page.
			if (handle.Group == Name) { return GetGroup(handle.Page); }

			foreach (HandleGroup group in Groups)
			{
				if (group.Name == handle.Group)
				{
					return group;
				}
			}

			throw new ArgumentOutOfRangeException("Operation on a handle that is not owned by this handle group");
		}

		public override bool IsMatchingPage(string itemGroupName, int itemPage, int groupPage)
		{
			var group = GetGroup(groupPage);
			
			// For an item named for this group, the pages must match exactly. The page is then
			// converted to the child offset and the child's name, so the child compares in its own
			// terms.
			if (itemGroupName == Name)
			{
				if (itemPage != groupPage) { return false; }
				itemPage = PageToGroupOffset(itemPage);
				itemGroupName = group.Name;
			}

			return group.IsMatchingPage(itemGroupName, itemPage, PageToGroupOffset(groupPage));
		}
		internal override HandleGroupPage GetHandlePage(int page)
		{
			// Both page lookups delegate to the owning child at its offset.
			return GetGroup(page).GetHandlePage(PageToGroupOffset(page));
		}
		public override bool TryGetHandlePage(int pageIndex, out HandleGroupPage page) { return GetGroup(pageIndex).TryGetHandlePage(PageToGroupOffset(pageIndex), out page); }

		internal override void Add(Handle handle)
		{
			// base.Add runs first. The handle is then rewritten to its child: for example, with 3
			// children, page 5 becomes the third child, page 1. Its display name comes from
			// DisplayName, or Name if that is empty.
			base.Add(handle);

			lock (this.handleLock)
			{
				if (handle.Group == Name)
				{
					var group = GetGroup(handle.Page);
					handle.Group = group.Name;
					handle.GroupName = string.IsNullOrEmpty(DisplayName) ? Name : DisplayName;
					handle.Page = PageToGroupOffset(handle.Page);
				}
			}
		}

		internal override AcwHandleLocation GetAcwHandleLocationInGroup(Handle handle)
		{
			if (handle == null) { throw new ArgumentNullException("Parameter handle was null when trying to return an AcwHandleLocation in an InterlacedHandleGroup."); }

			// Only handles still addressed to this group can be located here; any other handle
			// throws.
			if (handle.Group == Name)
			{
				return new AcwHandleLocation(GetGroup(handle.Page).Name, PageToGroupOffset(handle.Page), handle.Index);
			}

			throw new ArgumentOutOfRangeException("handle", "The handle.Group parameter was not the same as this InterlacedHandleGroup's Name property.");
		}

		#endregion

		#region IHandleGroup Members

		// Regardless of the individual group page contents, make a array containing every handle in this group.
		public override List<Handle> AllHandles()
		{
			List<Handle> allHandle = new List<Handle>();
			foreach (HandleGroup group in Groups)
			{
				allHandle.AddRange(group.AllHandles());
			}
			return allHandle;
		}

		internal override Dictionary<int, Handle> HeldHandles
		{
			get 
			{
				// Merged by index; if two children hold the same index, the later child's handle
				// wins.
				var heldHandles = new Dictionary<int, Handle>();
				foreach (HandleGroup group in Groups)
				{
					foreach (var element in group.HeldHandles)
					{
						heldHandles[element.Key] = element.Value;
					}
				}
				return heldHandles;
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
		/// Returns true when another handle occupies the slot over this page. This covers a
		/// different handle held at this index in the owning child, or another child holding the
		/// index. The exceptions are a FullyLocked lock on that child's held handle, or a
		/// TransparentLocked lock while this page has no handle at the index.
		/// </summary>
		public override bool IsHeldOver(int page, int index)
		{
			lock (this.handleLock)
			{
				HandleGroup group = GetGroup(page);
				if (group.IsHeld(index))
				{
					Handle handle = this[page, index];
					Handle heldHandle = group.HeldHandles[index];

					if (handle != heldHandle)
					{
						return true;
					}
				}

				foreach (HandleGroup otherGroup in Groups)
				{
					if (otherGroup == group) { continue; }

					if (otherGroup.IsHeld(index))
					{
						HandleGroup.LockedHandleSlot lockInfo;
						if (!otherGroup.TryGetLockedHandle(index, out lockInfo))
						{
							return true;
						}

						switch (lockInfo.LockState)
						{
							case HandleGroup.LockStates.FullyLocked: if (lockInfo.Handle != otherGroup.HeldHandles[index]) { return true; } break;
							case HandleGroup.LockStates.TransparentLocked:
								if (!GetHandlePage(page).ContainsKey(index)) { break; }
								return true;
							default: return true;
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Checks every child so that at most one handle per index is held across the whole
		/// interlaced group. Holding the same item again returns quietly, and a different held item
		/// throws.
		/// </summary>
		public override void HoldHandle(Handle item)
		{
			foreach (HandleGroup group in Groups)
			{
				lock (this.handleLock)
				{
					Handle handle;
					if (group.HeldHandles.TryGetValue(item.Index, out handle))
					{
						if (handle == item)
						{
							return;
						}

						throw new ApplicationException("A handle is already held at this index. Only one item per group index may be held.");
					}
				}
			}

			GetGroup(item).HoldHandle(item);
		}

		public override Handle this[int index]
		{
			// A held handle in any child, first in child order, takes precedence over the page's
			// own handle.
			get
			{
				Handle handle = null;
				foreach (HandleGroup group in Groups)
				{
					if (group.HeldHandles.TryGetValue(index, out handle))
					{
						return handle;
					}
				}

				return base[index];
			}
		}

		public override bool Vacant(int page, int index, bool ignoreHeldHandles, bool ignoreLockedHandles)
		{
			// With both kinds ignored, only the owning child's page decides. Otherwise, a hold or
			// lock at this index in any child makes the slot occupied on every interlaced page.
			if (ignoreHeldHandles && ignoreLockedHandles)
			{
				return GetGroup(page).Vacant(PageToGroupOffset(page), index, ignoreHeldHandles, ignoreLockedHandles);
			}

			foreach (HandleGroup group in Groups)
			{
				if ((!ignoreHeldHandles && group.IsHeld(index)) || (!ignoreLockedHandles && group.IsLocked(index)))
				{
					return false;
				}
			}

			return GetGroup(page).Vacant(PageToGroupOffset(page), index, ignoreHeldHandles, ignoreLockedHandles);
		}

		public override void ReleaseHeldHandle(Handle item)
		{
			GetGroup(item).ReleaseHeldHandle(item);
		}

		/// <summary>
		/// Releasing by index clears that index in every child.
		/// </summary>
		public override void ReleaseHeldHandle(int index)
		{
			foreach (HandleGroup group in Groups)
			{
				group.ReleaseHeldHandle(index);
			}
		}

		public override void SetLockState(Handle handle, HandleGroup.LockStates state, bool release, MenuPropertyAuthorTypes author = MenuPropertyAuthorTypes.Programmer)
		{
			GetGroup(handle).SetLockState(handle, state, release, author);
		}

		/// <summary>
		/// Reports the first child, in order, that has a lock at the index; lockInfo is null when
		/// none has.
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

		public override void Reset()
		{
			// Children are reset before the base group.
			foreach (HandleGroup group in Groups)
			{
				group.Reset();
			}
			base.Reset();
		}

		public override void Release(int page, int index) { lock (this.handleLock) { Groups[PageToGroupIndex(page)].Release(PageToGroupOffset(page), index); } }
		
		internal override void Release(Handle handle)
		{
			// Null is ignored. Handles still addressed to this group are released by the base;
			// others are released by their owning child.
			if (handle != null)
			{

				lock (this.handleLock)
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

		#endregion

		#region Saving/Loading
		public override void Save(XmlWriter writer)
		{
			// InterlacedHandleGroups have an empty node.
		}

		public override void Load(XmlNode node)
		{
			// Only page data is loaded; Save writes nothing for this group.
			base.LoadHandleGroupPages(node);
		}
		#endregion

		public override void UpdateHandlePagesInfo()
		{
			// Rebuilds the whole map keyed by interlaced index, for example child 1, page 2 with 3
			// children gives key 7, and publishes it as "Handles.<Name>.Pages". Dictionary.Add
			// throws if a key repeats.
			var newPagesInfo = new Dictionary<int, HandleGroupPageInfo>();

			int groupIndex = 0;
			HandleGroupPageInfo pageInfo;
			foreach (HandleGroup group in Groups)
			{
				foreach (HandleGroupPage page in group.Pages)
				{
					pageInfo = new HandleGroupPageInfo();
					pageInfo.PageIndex = PageToInterlacedIndex(groupIndex, page.Index);
					pageInfo.PageLegend = page.Name;

					newPagesInfo.Add(PageToInterlacedIndex(groupIndex, page.Index), pageInfo);
				}
				++groupIndex;
			}
			Provider.SetProperty("Handles." + Name + ".Pages", newPagesInfo);
		}

		#region PageNameGeneration

		public override string GetPageName(Handle handle, PageNameFormat format)
		{
			HandleGroup group = GetGroup(handle);
			int pageIndex = GetHandlePageIndex(handle);
			// The legend is taken from the child's page at that offset, or left empty if the child
			// has no such page.
			int sourcePageIndex = PageToGroupOffset(pageIndex);

			string pageLegend;
			// We have to specifically use the group, rather than base, the base group will not contain
			// all the possible pages.
			HandleGroupPage page;
			if (group.TryGetHandlePage(sourcePageIndex, out page))
			{
				pageLegend = page.Name;
			}
			else
			{
				pageLegend = string.Empty;
			}

			return FormatPageName(format, pageIndex, pageLegend);
		}

		public override int GetMaxOccupiedPage()
		{
			// Floor of 0. For example, with 2 children whose maximum pages are 3 and 2, the
			// results are 3 * 2 + 0 = 6 and 2 * 2 + 1 = 5, so 6 is returned.
			int maxPage = 0;

			foreach (HandleGroup group in Groups)
			{
				int lastPage = group.GetMaxOccupiedPage();
				lastPage = PageToInterlacedIndex(group, lastPage);
				if (lastPage > maxPage) { maxPage = lastPage; }
			}

			return maxPage;
		}

		#endregion

		// Return true if this InterlacedHandleGroup should appear in the "System" index button
		// This should occur when an InterlacedHandleGroup contains any FixtureHandleGroups that are supposed to appear in the "System" index button
		public override bool AllowInSystem
		{
			get
			{
				return Groups.Any(g => g.AllowInSystem);
			}
			// Setting pushes the value to every child; this group stores no value of its own.
			set
			{
				foreach (var g in Groups)
				{
					g.AllowInSystem = value;
				}
			}
		}
	}
}
