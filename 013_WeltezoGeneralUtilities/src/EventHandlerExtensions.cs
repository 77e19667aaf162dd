using System;

namespace Weltezo.General.Utilities
{
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Raises the event when it has subscribers; an event with none is skipped.
        /// </summary>
        public static void FastInvoke(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }
    }
}
