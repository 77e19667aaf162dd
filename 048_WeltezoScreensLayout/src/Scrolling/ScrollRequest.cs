using System;

namespace Weltezo.Screens.Layout.Scrolling
{

    /// <summary>
    /// Describes a request to scroll a control
    /// </summary>
    public class ScrollRequest : EventArgs
    {

        /// <summary>
        /// count depends on the behaviour: an absolute offset for AbsoluteScroll, a relative amount
        /// for Scroll, and 0 for the line and page moves sent by ScrollManager.
        /// </summary>
        public ScrollRequest(Directions direction, Behaviour scroll, float count)
        {
            Direction = direction;
            Scroll = scroll;
            Count = count;
        }

        /// <summary>
        /// Axis to which the scroll refers
        /// </summary>
        public Directions Direction { get; set; }

        /// <summary>
        /// What type of scroll behaviour is requested.
        /// </summary>
        public Behaviour Scroll { get; set; }

        /// <summary>
        /// How many lines/pages/pixels (dependent in the scroll type)
        /// </summary>
        public float Count {get;set;}

        /// <summary>
        /// The kinds of scroll that can be requested
        /// </summary>
        public enum Behaviour
        {
            /// <summary>
            /// WorkspaceWindow.Apply uses this to restore a saved offset.
            /// </summary>
            AbsoluteScroll,
            Scroll,
            LineUp,
            LineDown,
            PageUp,
            PageDown,
            Start,
            End
        }

        /// <summary>
        /// The axes a scroll can apply to
        /// </summary>
        public enum Directions
        {
            Vertical,
            Horizontal,
            Zoom
        }
    }
}
