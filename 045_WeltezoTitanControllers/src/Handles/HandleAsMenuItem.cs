using System;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// This menu item represents a link to an existing handle instance 
    /// and will take its visual appearance from that handle.
    /// </summary>
    public class HandleAsMenuItem : MenuItem
    {
        EventHandler selectionStateChangedCallback;
        Handle handle;
        
        /// <summary>
        /// The menu text comes from handle.ToString() and Description at construction and is not
        /// refreshed if they change later.
        /// </summary>
        public HandleAsMenuItem(Handle handle)
            : base(handle.ToString(), handle.Description, handle.Description)
        {
            // Kept in a field so the same delegate instance is used for both subscribing and
            // unsubscribing.
            this.selectionStateChangedCallback=new EventHandler(Handle_SelectionStateChanged);
            this.Handle=handle;
        }

        void Handle_SelectionStateChanged(object sender, EventArgs e)
        {
            // Highlight mirrors Handle.Highlighted each time SelectedChanged fires.
            this.Highlight = Handle.Highlighted;
        }

        /// <summary>
        /// The handle instance that this menu item links to.
        /// </summary>
        public Handle Handle
        {
            get { return this.handle; }
            set
            {
                // Moves the subscription from the old handle to the new one; null detaches.
                if(this.handle != value)
                {
                    if(this.handle!=null)
                    {
                        this.Handle.SelectedChanged -= this.selectionStateChangedCallback;
                    }
                    this.handle = value;
                    if(this.handle!=null)
                    {
                        this.Handle.SelectedChanged +=this.selectionStateChangedCallback;
                    }
                }
            }
        }

        public override void Dispose()
        {
            // Detaching first stops the handle's SelectedChanged event from keeping this item
            // reachable after disposal.
            this.Handle = null;
            base.Dispose();
        }
    }
}
