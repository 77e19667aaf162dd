using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;
using System.Threading;
using System.Xml;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.HandleObserver {
	/// <summary>
	/// A view onto a handle group that allows it to be scrolled, or bound to the current group page.
	/// </summary>
	public class HandleGroupView : ISaveable, IDisposable {
		private HandleController controller;
		private HandleGroup group;
		private int page;
		private HandleGroupPage groupPage;
		private string pageName = String.Empty;
		private bool followCurrentPage;
		private int startIndex;
		protected object handleViewsLock = new object();
		private HandleView[] views;

		public HandleGroupView(HandleController controller, HandleGroup group, int page, bool followCurrentPage,
			int startIndex) {

			// Controller must be set before OnPageChanged and Load, since both reach the
			// controller or the group it supplies.
			Controller = controller;
			this.Group = group;
			Page = page;
			PageName = group.GetHandlePage(page).Name;
			this.followCurrentPage = followCurrentPage;
			this.startIndex = startIndex;

			// When following, this moves the view to the group's live page; otherwise it only
			// raises PageChanged.
			OnPageChanged();
		}

		public HandleGroupView(HandleController controller, XmlNode node) {
			Controller = controller;
			Load(node);
			// Load may leave Group null if the node has no group name, and OnPageChanged then
			// fails when following the current page.
			OnPageChanged();
		}

		protected ProgrammerController programmers {
			get { return Controller.Programmers; }
		}

		protected HandleController Controller {
			get { return controller; }
			set {
				// Unhooks from the old controller first so a reassigned or disposed view stops
				// getting its release and reset events.
				if (controller != null) {
					controller.HandleReleased -= new EventHandler<HandleReleasedEventArgs>(controller_HandleReleased);
					controller.HandlesReset -= new EventHandler(controller_HandlesReset);
				}
				controller = value;
				if (controller != null) {
					controller.HandleReleased += new EventHandler<HandleReleasedEventArgs>(controller_HandleReleased);
					controller.HandlesReset += new EventHandler(controller_HandlesReset);
				}
			}
		}

		/// <summary>
		/// The group from which this view is showing handles.
		/// </summary>
		public HandleGroup Group {
			get { return group; }
			set {
				// Swapping groups moves all three subscriptions, so an old group cannot keep
				// driving this view.
				if (group != null) {
					group.PageChanged -= new EventHandler(group_PageChanged);
					group.VacantHighlightChanged -= new EventHandler(group_VacantHighlightChanged);
					group.HandleClaimed -= new EventHandler<HandleEventArgs>(group_HandleClaimed);
				}
				group = value;
				if (group != null) {
					group.PageChanged += new EventHandler(group_PageChanged);
					group.VacantHighlightChanged += new EventHandler(group_VacantHighlightChanged);
					group.HandleClaimed += new EventHandler<HandleEventArgs>(group_HandleClaimed);
				}
			}
		}

		public event EventHandler PageChanged;

		/// <summary>
		/// The page of the group currently being shown be this view.
		/// </summary>
		public int Page {
			get { return page; }
			set {
				page = value;
				if (Group != null) {
					// The page name is taken from the group's page object before GroupPage moves
					// the name-change subscription.
					PageName = Group.GetHandlePage(Page).Name;
					GroupPage = Group.GetHandlePage(Page);
				} else {
					GroupPage = null;
				}
				// Each child view reloads its handle on a page change through HandleView.Page,
				// which only acts when the value differs.
				if (HandleViews != null) {
					foreach (HandleView view in HandleViews) {
						if (view != null) {
							view.Page = page;
						}
					}
				}
				// Raised on every set, even when the page number did not change.
				if (PageChanged != null) {
					PageChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Retrieves the currently selected page within the group.
		/// </summary>
		public HandleGroupPage GroupPage {
			get { return groupPage; }
			set {
				// The reference check stops a second subscription to the same page's NameChanged.
				if (groupPage != value) {
					if (groupPage != null) {
						groupPage.NameChanged -= new EventHandler(Page_NameChanged);
					}
					groupPage = value;
					if (groupPage != null) {
						groupPage.NameChanged += new EventHandler(Page_NameChanged);
					}
				}
			}
		}

		public bool Selected {
			// Throws when Group is null.
			get { return this.Page == Group.Page; }
		}

		void Page_NameChanged(object sender, EventArgs e) {
			if (Group != null) {
				PageName = Group.GetHandlePage(Page).Name;
			}
		}

		public event EventHandler PageNameChanged;

		/// <summary>
		/// The display name of the page currently shown by this view.
		/// </summary>
		public string PageName {
			get { return pageName; }
			set {
				if (pageName != value) {
					pageName = value;
					if (PageNameChanged != null) {
						PageNameChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// True if this view is bound to the current page of its group.
		/// </summary>
		public bool FollowCurrentPage {
			get { return followCurrentPage; }
			set { followCurrentPage = value; }
		}

		/// <summary>
		/// The first page index to show.
		/// </summary>
		public int StartIndex {
			get { return startIndex; }
			set { startIndex = value; }
		}

		/// <summary>
		/// The last page index that would be shown with the current view width.
		/// </summary>
		public int EndIndex {
			// With StartIndex 4 and 8 views, EndIndex is 11. With no views it is StartIndex - 1.
			get { return StartIndex + Width - 1; }
		}

		/// <summary>
		/// The number of handles across this view.
		/// </summary>
		public int Width {
			get {
				if (HandleViews != null) {
					return HandleViews.Length;
				}
				return 0;
			}
		}

		/// <summary>
		/// This is the 'real' repeating-buffer of handle views. All views are 'actual-sized' handle views.
		/// </summary>
		/// <remarks>Lock <see cref="handleViewsLock"/> when accessing the handle views.</remarks>
		public HandleView[] HandleViews {
			get {
				lock (handleViewsLock) {
					return views;
				}
			}
			set {
				lock (handleViewsLock) {
					views = value;
				}
			}
		}

		/// <summary>
		/// This creates the handle views necessary for presenting handles.
		/// </summary>
		/// <param name="handlesAcrossWidth">How many totals handles should be able to be
		/// displayed over the width of the screen.</param>
		/// <remarks>Lock <see cref="handleViewsLock"/> when accessing the handle views.</remarks>
		protected virtual void CreateNewViews(int handlesAcrossWidth) {
			lock (handleViewsLock) {
				// Slots start out null; subclasses fill them, and every loop here skips null
				// entries.
				this.HandleViews = new HandleView[handlesAcrossWidth];
			}
		}

		/// <summary>
		/// Calls each handle view's HandleReleased method. Used to clear the views after
		/// a handle group purge.
		/// </summary>
		public void ResetAll() {
			lock (handleViewsLock) {
				if (HandleViews != null) {
					foreach (HandleView view in HandleViews) {
						if (view != null) {
							view.HandleReleased();
						}
					}
				}
			}
		}

		/// <summary>
		/// If following the current page, moves to the group's page.
		/// Otherwise, raises the page changed event.
		/// </summary>
		protected void OnPageChanged() {
			if (FollowCurrentPage) {
				this.Page = Group.Page;
			} else {
				if (PageChanged != null) {
					PageChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Tests to see if a handle index is in range. The range is tested
		/// against the current start index and width.
		/// </summary>
		/// <param name="index">The index to be tested.</param>
		/// <returns>True if said index is between the beginning and the end
		/// of the current view on the handle group.</returns>
		protected bool ContainsHandleIndex(int index) {
			lock (handleViewsLock) {
				//Gets the handle at an index, in the range of the first and last indexes shown by the current view
				return views != null
					&& index >= StartIndex && index < startIndex + views.Length;
			}
		}

		/// <summary>
		/// Looks up a HandleView from a handle index.
		/// </summary>
		/// <param name="index">Index of the handle. This can be an absolute
		/// index, and the converstion to a view index is handled automatically.</param>
		/// <returns>The HandleView containing the specified handle.</returns>
		/// <remarks>Lock <see cref="handleViewsLock"/> when using this method.</remarks>
		protected HandleView HandleViewAtHandleIndex(int index) {
			lock (handleViewsLock) {
				// No bounds check here; callers must first test the index with ContainsHandleIndex
				// or this can throw.
				return views[index - StartIndex];
			}
		}

		#region Save State
		public string XmlNodeName {
			get { return XmlName; }
		}

		public static string XmlName {
			get { return "handleGroupViewInfo"; }
		}

		/// <summary>
		/// Save the state of this handle and it's child objects.
		/// </summary>
		/// <param name="writer">XmlWriter object to use to save the state.</param>
		public void Save(System.Xml.XmlWriter writer) {
			writer.WriteStartElement(XmlNodeName);

			// write the group name, the current page and whether or not we are following the live group page
			writer.WriteAttributeString("groupName", Group.Name);
			writer.WriteAttributeString("page", Page.ToString());
			writer.WriteAttributeString("followCurrentPage", FollowCurrentPage.ToString());
			writer.WriteAttributeString("startIndex", StartIndex.ToString());

			writer.WriteEndElement();
		}

		/// <summary>
		/// Load the state of this handle and it's child objects.
		/// </summary>
		/// <param name="node">Xml node containing the state to load.</param>
		public void Load(System.Xml.XmlNode node) {
			// Rejects nodes of the wrong element type before any attribute is read.
			if (node == null || node.Name != XmlNodeName) {
				throw new ObvolinLoadShowException("Attempt to load a " + this.GetType().ToString()
					+ " from a node that isn't a " + XmlNodeName);
			}

			// set the group
			System.Xml.XmlNode child = node.SelectSingleNode("@groupName");
			if (child != null) {
				this.Group = Controller.Group(child.Value);
			}

			// set whether or not it should follow the current group page
			child = node.SelectSingleNode("@followCurrentPage");
			bool followCurrentPage;
			// Missing or unparsable attributes keep the current values instead of failing the
			// load.
			if ((child != null) && bool.TryParse(child.Value, out followCurrentPage)) {
				this.FollowCurrentPage = followCurrentPage;
			}

			// set the current group page
			child = node.SelectSingleNode("@page");
			int page;
			if ((child != null) && int.TryParse(child.Value, out page)) {
				this.Page = page;
			}

			// set the current start index
			child = node.SelectSingleNode("@startIndex");
			int startIndex;
			if ((child != null) && int.TryParse(child.Value, out startIndex)) {
				this.StartIndex = startIndex;
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Performs necessary cleanups before this object is thrown out.
		/// </summary>
		public virtual void Dispose() {
			// Clears the controller and group first so no events arrive while the views are being
			// disposed.
			this.Controller = null;
			this.Group = null;
			this.GroupPage = null;
			DisposeOfHandleViews();
		}

		/// <summary>
		/// Disposes of the handle views.
		/// </summary>
		public void DisposeOfHandleViews() {
			if (HandleViews != null) {
				foreach (HandleView view in HandleViews) {
					if (view != null) {
						view.Dispose();
					}
				}
				HandleViews = null;
			}
		}
		#endregion

		/// <summary>
		/// Retrieves the handle views displaying a particular handle.
		/// This never returns more than one view.
		/// </summary>
		/// <param name="handle">The handle for which to retrieve views.</param>
		/// <returns>A collection of handle views displaying the handle.</returns>
		protected ICollection<HandleView> LookupHandleViews(Handle handle) {
			List<HandleView> views = new List<HandleView>();

			// The page is checked before the index, so a handle at the same index on another page
			// is not matched.
			if (Group.IsMatchingPage(handle.Group, handle.Page, Page)) {
				lock (handleViewsLock) {
					if (ContainsHandleIndex(handle.Index)) {
						views.Add(HandleViewAtHandleIndex(handle.Index));
					}
				}
			}
			return views;
		}

		#region Callbacks
		/// <summary>
		/// Handles the group handle claimed event.
		/// </summary>
		protected virtual void group_HandleClaimed(object sender, HandleEventArgs e) {
			foreach (HandleView view in LookupHandleViews(e.Handle)) {
				if (view != null) {
					view.HandleClaimed();
				}
			}
		}

		/// <summary>
		/// Called when a handle is released from the controller.
		/// </summary>
		/// <param name="sender">The handle controller.</param>
		/// <param name="e">The handle released event args.</param>
		protected virtual void controller_HandleReleased(object sender, HandleEventArgs e) {
			// This tests against this view's page, as LookupHandleViews does, so a release reaches
			// the view showing the handle even when it is not on the group's live page.
			if (this.Group != null && Group.IsMatchingPage(e.Handle.Group, e.Handle.Page, Page)) {
				foreach (HandleView view in LookupHandleViews(e.Handle)) {
					view.HandleReleased();
				}
			}
		}

		/// <summary>
		/// If the handles are reset, call <see cref="ResetAll"/> to make sure that
		/// any attached handle renderes are released.
		/// </summary>
		protected virtual void controller_HandlesReset(object sender, EventArgs e) {
			ResetAll();
		}

		protected virtual void group_PageChanged(object sender, EventArgs e) {
			OnPageChanged();
		}


		/// <summary>
		/// If the vacant highlight flag has changed, call <see cref="HandleView.HighlightVacantChanged()"/>
		/// on the fader views.
		/// </summary>
		protected virtual void group_VacantHighlightChanged(object sender, EventArgs e) {
			// Copies the array under the lock and calls the views outside it, so view callbacks
			// never run while the lock is held.
			List<HandleView> views = new List<HandleView>();
			lock (handleViewsLock) {
				if (HandleViews != null) {
					views = new List<HandleView>(HandleViews);
				}
			}

			foreach (HandleView view in views) {
				if (view != null) {
					view.HighlightVacantChanged();
				}
			}
		}
		#endregion
	}
}
