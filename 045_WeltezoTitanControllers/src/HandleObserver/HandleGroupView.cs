/*
 * Presents a fixed-width window of HandleView slots over one page of a HandleGroup, starting at
 * StartIndex, and keeps those slots in step with the group and the controller. The Controller and
 * Group setters unhook the old source and hook the new one. Claim, release, reset, page and
 * highlight events therefore arrive here and go to the views whose indices a handle's footprint
 * covers. The page can be pinned or can follow the group's current page, and the settings
 * round-trip through XML attributes. The base class only allocates an empty view array, leaving
 * its slots null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.HandleObserver
{
    public class HandleGroupView : ISaveable, IDisposable
    {
        private HandleController controller;
        private HandleGroup group;
        private int page;
        private HandleGroupPage groupPage;
        /// <summary>
        /// When true, each group page change moves this view to the group's current page instead of
        /// keeping the pinned page.
        /// </summary>
        private bool followCurrentPage;
        private int startIndex;
        private HandleView[] views;
        private string pageName = string.Empty;

        // Lock for modification of handle views.
        protected object handleViewsLock = new object();

        /// <summary>
        /// Group must be assigned before Page, because the Page setter resolves the page name and
        /// GroupPage through it. followCurrentPage is stored after Page, so the closing
        /// OnPageChanged moves the view to the group's current page when following is on. No views
        /// exist yet, so the Page setter has none to update.
        /// </summary>
        public HandleGroupView(HandleController controller, HandleGroup group, int page, bool followCurrentPage, int startIndex)
        {
            Controller = controller;
            Group = group;
            Page = page;
            PageName = group.GetHandlePage(page).Name;
            this.followCurrentPage = followCurrentPage;
            this.startIndex = startIndex;

            OnPageChanged();
        }

        /// <summary>
        /// Controller is assigned first because Load looks the group up by name through it, and
        /// OnPageChanged then applies the loaded follow flag.
        /// </summary>
        public HandleGroupView(HandleController controller, XmlNode node)
        {
            Controller = controller;
            Load(node);

            OnPageChanged();
        }

        protected ProgrammerController programmers { get { return Controller.Programmers; } }

        protected HandleController Controller
        {
            get
            {
                return controller;
            }

            // Swapping the controller moves the HandleReleased and HandlesReset subscriptions, so
            // assigning null, as Dispose does, detaches this view from it.
            set
            {
                if (controller != null)
                {
                    controller.HandleReleased -= controller_HandleReleased;
                    controller.HandlesReset -= controller_HandlesReset;
                }

                controller = value;

                if (controller != null)
                {
                    controller.HandleReleased += controller_HandleReleased;
                    controller.HandlesReset += controller_HandlesReset;
                }
            }
        }

        public HandleGroup Group
        {
            get
            {
                return group;
            }

            // Moves all four group subscriptions together; assigning null detaches the view from
            // the group entirely.
            set
            {
                if (group != null)
                {
                    group.PageChanged -= group_PageChanged;
                    group.VacantHighlightChanged -= group_VacantHighlightChanged;
                    group.HandleClaimed -= group_HandleClaimed;
                    group.HandleReleased -= group_HandleReleased;
                }

                group = value;

                if (group != null)
                {
                    group.PageChanged += group_PageChanged;
                    group.VacantHighlightChanged += group_VacantHighlightChanged;
                    group.HandleClaimed += group_HandleClaimed;
                    group.HandleReleased += group_HandleReleased;
                }
            }
        }

        public event EventHandler PageChanged;
        public int Page
        {
            get
            {
                return page;
            }
            // Raises PageChanged on every assignment, even with the same value, while each
            // HandleView ignores a page it already shows. With a null Group, GroupPage is cleared
            // and PageName keeps its old text.
            set
            {
                page = value;
                if (Group != null)
                {
                    PageName = Group.GetHandlePage(Page).Name;
                    GroupPage = Group.GetHandlePage(Page);
                }
                else
                {
                    GroupPage = null;
                }

                if (HandleViews != null)
                {
                    foreach (var hv in HandleViews)
                    {
                        if (hv != null)
                        {
                            hv.Page = page;
                        }
                    }
                }

                if (PageChanged != null)
                {
                    PageChanged(this, EventArgs.Empty);
                }
            }
        }

        public HandleGroupPage GroupPage
        {
            get
            {
                return groupPage;
            }
            // Only a different reference moves the NameChanged subscription, so the repeated
            // assignment on each Page set leaves exactly one handler attached.
            set
            {
                if (groupPage != value)
                {
                    if (groupPage != null)
                    {
                        groupPage.NameChanged -= Page_NameChanged;
                    }

                    groupPage = value;

                    if (groupPage != null)
                    {
                        groupPage.NameChanged += Page_NameChanged;
                    }
                }
            }
        }

        public bool Selected
        {
            // True when this view shows the page the group currently has; a Group must be set.
            get
            {
                return Page == Group.Page;
            }
        }

        /// <summary>
        /// Re-reads the name through the group for the current Page rather than from the sender, so
        /// the name matches the page this view shows.
        /// </summary>
        private void Page_NameChanged(object sender, EventArgs e)
        {
            if (Group != null)
            {
                PageName = Group.GetHandlePage(Page).Name;
            }
        }

        public event EventHandler PageNameChanged;
        public string PageName
        {
            get
            {
                return pageName;
            }
            set
            {
                // PageNameChanged fires only when the text actually changes.
                if (pageName != value)
                {
                    pageName = value;
                    if (PageNameChanged != null)
                    {
                        PageNameChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public bool FollowCurrentPage
        {
            get
            {
                return followCurrentPage;
            }
            set
            {
                followCurrentPage = value;
            }
        }

        public int StartIndex
        {
            get
            {
                return startIndex;
            }
            set
            {
                startIndex = value;
            }
        }

        /// <summary>
        /// Last handle index covered, inclusive: StartIndex 4 with 3 views gives 4 + 3 - 1 = 6, so
        /// the window is 4, 5 and 6. With no views Width is 0 and the result is StartIndex - 1.
        /// </summary>
        public int EndIndex
        {
            get
            {
                // We -1 as startIndex includes the start
                return StartIndex + Width - 1;
            }
        }

        /// <summary>
        /// Counts array slots, including slots that are still null.
        /// </summary>
        public int Width
        {
            get
            {
                if (HandleViews != null)
                {
                    return HandleViews.Length;
                }
                else
                {
                    return 0;
                }
            }
        }

        public HandleView[] HandleViews
        {
            // The lock covers reading and replacing the array reference, not writes to its
            // individual slots.
            get
            {
                lock (handleViewsLock)
                {
                    return views;
                }
            }
            set
            {
                lock (handleViewsLock)
                {
                    views = value;
                }
            }
        }

        /// <summary>
        /// Allocates one slot per handle across the width, all starting null. The HandleViews
        /// setter re-enters the same lock, which a Monitor lock allows on the same thread.
        /// </summary>
        protected virtual void CreateNewViews(int handlesAcrossWidth)
        {
            lock (handleViewsLock)
            {
                HandleViews = new HandleView[handlesAcrossWidth];
            }
        }

        /// <summary>
        /// Asks each existing view to rebind, as a handle release does; each view queues that work
        /// instead of doing it while this lock is held.
        /// </summary>
        public void ResetAll()
        {
            lock (handleViewsLock)
            {
                if (HandleViews != null)
                {
                    foreach (HandleView handleView in HandleViews)
                    {
                        if (handleView != null)
                        {
                            handleView.HandleReleased();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When following, assigning Page raises PageChanged through the setter. Otherwise the page
        /// stays pinned and the event is raised directly so listeners still refresh.
        /// </summary>
        protected void OnPageChanged()
        {
            if (FollowCurrentPage)
            {
                Page = Group.Page;
            }
            else
            {
                if (PageChanged != null)
                {
                    PageChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True when any index falls in the half-open range from StartIndex to StartIndex plus the
        /// view count. With StartIndex 8 and 4 views the range is 8 to 11, so {7, 10} matches and
        /// {3, 12} does not. No views means false.
        /// </summary>
        protected bool ContainsHandleIndex(IEnumerable<int> indexes)
        {
            lock (handleViewsLock)
            {
                if (views == null)
                {
                    return false;
                }

                return (indexes.Any(index => index >= StartIndex && index < startIndex + views.Length));
            }
        }

        /// <summary>
        /// Maps each in-range index to its array slot by subtracting StartIndex, so index 10 with
        /// StartIndex 8 gives slot 2, and out-of-range indices are dropped. The query runs only
        /// when enumerated; LookupHandleViews enumerates it inside handleViewsLock.
        /// </summary>
        protected IEnumerable<HandleView> HandleViewsAtHandleIndexes(IEnumerable<int> indexes)
        {
            lock (handleViewsLock)
            {
                return indexes.Where(index => index >= StartIndex && index < StartIndex + views.Length)
                              .Select(index => views[index - StartIndex]);
            }
        }

        #region Saving

        public string XmlNodeName
        {
            get
            {
                return XmlName;
            }
        }

        /// <summary>
        /// Shared element name: Save writes it and Load checks the node against it.
        /// </summary>
        public static string XmlName
        {
            get
            {
                return "handleGroupViewInfo";
            }
        }

        /// <summary>
        /// Writes one empty element with four attributes, and a Group must be set. Booleans are
        /// written as True or False, which bool.TryParse in Load reads back.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(this.XmlNodeName);

            // save group name (by explicit name instead of page, as we might be follwing current page)
            writer.WriteAttributeString("groupName", Group.Name);

            writer.WriteAttributeString("page", Page.ToString());
            writer.WriteAttributeString("followCurrentPage", this.FollowCurrentPage.ToString());
            writer.WriteAttributeString("startIndex", this.StartIndex.ToString());
            writer.WriteEndElement();
        }

        public void Load(XmlNode node)
        {
            // A null node, or one with another element name, is rejected before any setting
            // changes.
            if ((node == null) || (node.Name != this.XmlNodeName))
            {
                throw new ObvolinLoadShowException("Attempt to load a " + GetType().ToString() +
                                                " from a node that isn't a " + this.XmlNodeName);
            }

            // Each attribute is optional, and a missing or unparsable value leaves the current
            // setting. The group is restored first so that the Page setter resolves the page name
            // and GroupPage against the loaded group.
            XmlNode subNode = node.SelectSingleNode("@groupName");
            if (subNode != null)
            {
                Group = Controller.Group(subNode.Value);
            }

            subNode = node.SelectSingleNode("@followCurrentPage");
            bool followCurrentPageTemp;
            if ((subNode != null) && bool.TryParse(subNode.Value, out followCurrentPageTemp))
            {
                FollowCurrentPage = followCurrentPageTemp;
            }

            subNode = node.SelectSingleNode("@page");
            int pageTemp;
            if ((subNode != null) && int.TryParse(subNode.Value, out pageTemp))
            {
                this.Page = pageTemp;
            }

            subNode = node.SelectSingleNode("@startIndex");
            int startIndexTemp;
            if ((subNode != null) && Int32.TryParse(subNode.Value, out startIndexTemp))
            {
                this.StartIndex = startIndexTemp;
            }
        }
        #endregion

        /// <summary>
        /// Nulling Controller, Group and GroupPage through their setters removes the event
        /// subscriptions this view made, so those sources stop calling in before the views are
        /// disposed.
        /// </summary>
        public virtual void Dispose()
        {
            Controller = null;
            Group = null;
            GroupPage = null;

            // Dispose of the HandleViews.
            DisposeOfHandleViews();
        }

        /// <summary>
        /// Clears the array after disposing its views, so Width drops to 0 and later lookups find
        /// nothing.
        /// </summary>
        public void DisposeOfHandleViews()
        {
            // Dispose of the HandleViews.
            if (HandleViews != null)
            {
                foreach (var handleView in HandleViews)
                {
                    if (handleView != null)
                    {
                        handleView.Dispose();
                    }
                }

                HandleViews = null;
            }
        }

        #region GroupEventHandlers

        // Access all HandleViews.
        protected ICollection<HandleView> LookupHandleViews(Handle handle)
        {
            // A handle can cover several indices, so the result holds every view under its
            // footprint that falls inside the window. The result is empty when the handle belongs
            // to another group or page than Page, or lies wholly outside the window. Entries may
            // be null.
            var result = new List<HandleView>();

            if (Group.IsMatchingPage(handle.Group, handle.Page, Page))
            {
                lock (handleViewsLock)
                {
                    var indexes = handle.HandleFootprintIndices;
                    if (ContainsHandleIndex(indexes))
                    {
                        result.AddRange(HandleViewsAtHandleIndexes(indexes));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each matched view queues its own rebind, so this handler returns without waiting for the
        /// redraw.
        /// </summary>
        protected virtual void group_HandleClaimed(object sender, HandleEventArgs e)
        {
            foreach (HandleView handleView in LookupHandleViews(e.Handle))
            {
                if (handleView != null)
                {
                    handleView.HandleClaimed();
                }
            }
        }

        void group_HandleReleased(object sender, HandleEventArgs e)
        {
            foreach (HandleView handleView in LookupHandleViews(e.Handle))
            {
                handleView.HandleReleased();
            }
        }
        #endregion

        #region ControllerEventHandlers

        /// <summary>
        /// Adds a check against the group's current page, so a release reaches views only when both
        /// that page and this view's Page match the handle.
        /// </summary>
        protected virtual void controller_HandleReleased(object sender, HandleEventArgs e)
        {
            if ((Group != null) && Group.IsMatchingPage(e.Handle.Group, e.Handle.Page, Group.Page))
            {
                foreach (HandleView handleView in LookupHandleViews(e.Handle))
                {
                    handleView.HandleReleased();
                }
            }
        }

        /// <summary>
        /// A controller-wide reset makes every view rebind.
        /// </summary>
        protected virtual void controller_HandlesReset(object sender, EventArgs e)
        {
            ResetAll();
        }
        #endregion

        #region HandleEventHandlers

        /// <summary>
        /// Re-applies the follow setting on each group page change.
        /// </summary>
        protected virtual void group_PageChanged(object sender, EventArgs e)
        {
            OnPageChanged();
        }

        protected virtual void group_VacantHighlightChanged(object sender, EventArgs e)
        {
            // We have to create a copy of the current handleViews, so we don't run into a deadlock on the lock inside
            // we where possibly in the queue.
            var handleViewsCopy = new List<HandleView>();

            lock (handleViewsLock)
            {
                if (HandleViews != null)
                {
                    handleViewsCopy = new List<HandleView>(HandleViews);
                }
            }

            // We iterate the copy, so we don't care about concurrency.
            foreach (HandleView handleView in handleViewsCopy)
            {
                if (handleView != null)
                {
                    // Each view redraws through HighlightVacantChanged, outside handleViewsLock.
                    handleView.HighlightVacantChanged();
                }
            }
        }
        #endregion
    }
}
