using Weltezo.Menus;
using Weltezo.Menus.Providers;

namespace Weltezo.Screens.Layout.Scrolling
{
    /// <summary>
    /// A class that contains the action methods that the panel can act upon
    /// </summary>
    [MenuProvider("Windows.Scrolling")]
    public class ScrollManager
    {

        /// <summary>
        /// Null until SetFocus is called. Every scroll action does nothing while it is null.
        /// </summary>
        private IScrollable focus;

        /// <summary>
        /// The configurator for this extension (just because one is required by the interface) 
        /// </summary>
		protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Create a new instance and set up the actions for it
        /// </summary>
        public ScrollManager()
        {
            // Registration happens in the constructor, so this instance's actions and property are
            // available from creation.
            actionProvider.RegisterProvider(this);
        }

        /// <summary>
        /// Gets the current panel that will be scrolled by the action messages
        /// </summary>
        public IScrollable Focus { get { return focus; } protected set { focus = value; } }

        /// <summary>
        /// Set the window that will handle scroll requests
        /// </summary>
        /// <param name="focusItem"></param>
        public void SetFocus(IScrollable focusItem)
        {
            // Null is accepted and turns every scroll action into a no-op.
            Focus = focusItem;
        }

        #region Vertical scrolling actions

        /// <summary>
        /// Apply a vertical line offset
        /// </summary>
        /// <param name="scroll"></param>
        [MenuAction("Vertical.Scroll", typeof(IntHandler))]
        public void VerticalScroll(int value)
        {
            // value becomes the Count of a relative Scroll request. Its unit is left to the
            // focused control.
            if (Focus != null)
            {
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.Scroll, value));
            }
        }

        /// <summary>
        /// Move vertically up one line
        /// </summary>
        [MenuAction("Vertical.LineUp", typeof(VoidHandler))]
        public void VerticalLineUp()
        {
            if (Focus != null)
            {
                // Line and page requests carry a count of 0, because the behaviour alone says how
                // far to move.
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.LineUp, 0));
            }
        }

        /// <summary>
        /// Move down up one line
        /// </summary>
        [MenuAction("Vertical.LineDown", typeof(VoidHandler))]
        public void VerticalLineDown()
        {
            if (Focus != null)
            {
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.LineDown, 0));
            }
        }

        /// <summary>
        /// Move up up one page
        /// </summary>
        [MenuAction("Vertical.PageUp", typeof(VoidHandler))]
        public void VerticalPageUp()
        {
            if (Focus != null)
            {
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.PageUp, 0));
            }
        }

        /// <summary>
        /// Move up down one page
        /// </summary>
        [MenuAction("Vertical.PageDown", typeof(VoidHandler))]
        public void VerticalPageDown()
        {
            if (Focus != null)
            {
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.PageDown, 0));
            }
        }
        #endregion

        #region Horizontal Scrolling actions

        /// <summary>
        /// Scroll the display by the specified number of pixels
        /// </summary>
        /// <param name="scroll"></param>
        [MenuAction("Horizontal.Scroll", typeof(IntHandler))]
        public void HorizontalScroll(int value)
        {
            if (Focus != null)
            {
                // value becomes the Count of a relative Scroll request on the horizontal axis.
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.Scroll, value));
            }
        }

        /// <summary>
        /// Move left one column
        /// </summary>
        [MenuAction("Horizontal.LineUp", typeof(VoidHandler))]
        public void HorizontalLineUp()
        {
            if (Focus != null)
            {
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.LineUp, 0));
            }
        }

        /// <summary>
        /// Move right one column
        /// </summary>
        [MenuAction("Horizontal.LineDown", typeof(VoidHandler))]
        public void HorizontalLineDown()
        {
            if (Focus != null)
            {
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.LineDown, 0));
            }
        }

        /// <summary>
        /// Move left one column
        /// </summary>
        [MenuAction("Horizontal.PageUp", typeof(VoidHandler))]
        public void HorizontalPageUp()
        {
            if (Focus != null)
            {
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.PageUp, 0));
            }
        }

        /// <summary>
        /// Move right one column
        /// </summary>
        [MenuAction("Horizontal.PageDown", typeof(VoidHandler))]
        public void HorizontalPageDown()
        {
            if (Focus != null)
            {
                Focus.Scroll(new ScrollRequest(ScrollRequest.Directions.Horizontal, ScrollRequest.Behaviour.PageDown, 0));
            }
        }

        #endregion

        /// <summary>
        /// Exposed to menus under the name ScrollLock, starting as false.
        /// </summary>
        [MenuProperty("ScrollLock", false)]
        private readonly MenuProperty<bool> scrollLock = new MenuProperty<bool>(false);
        public bool ScrollLock
        {
            get
            {
                return scrollLock.Value;
            }
            set
            {
                scrollLock.Value = value;
            }
        }
    }
}
