using System;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Handles {
	/// <summary>
	/// A helper class to provide for showing handles in the soft menu.
	/// </summary>
	public class HandleAsMenuItem : MenuItem {
		private EventHandler selectionStateChangedCallback;
		private Handle handle;

		public HandleAsMenuItem(Handle handle) : base(handle.ToString(), handle.Description, handle.Description) {
			// The delegate is created once so the same instance can later be unsubscribed.
			selectionStateChangedCallback = new EventHandler(Handle_SelectionStateChanged);
			this.Handle = handle;
		}

		private void Handle_SelectionStateChanged(object sender, EventArgs e) {
			// The highlight follows handle.Highlighted, not the selection state named in the
			// event.
			this.Highlight = this.Handle.Highlighted;
		}

		/// <summary>
		/// The handle this menu item object represents.
		/// </summary>
		public Handle Handle {
			get { return handle; }
			set {
				if (handle != value) {
					if (handle != null) {
						this.Handle.SelectedChanged -= selectionStateChangedCallback;
					}
					handle = value;
					if (handle != null) {
						this.Handle.SelectedChanged += selectionStateChangedCallback;
					}
				}
			}
		}

		/// <summary>
		/// Disposes of this handle item.
		/// </summary>
		public override void Dispose() {
			// Setting the handle to null unhooks SelectedChanged before the base item is disposed.
			this.Handle = null;
			base.Dispose();
		}

	}
}
