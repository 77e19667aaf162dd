/*
 * Carries the stack id given to MenuItem.SelectItem to handlers of its Selected event.
 */
using System;

namespace Weltezo.Menus
{
    public class MenuItemSelectedEventArgs : EventArgs
    {
        public MenuItemSelectedEventArgs(string stackId)
        {
            this.CallingStackId = stackId;
        }

        public string CallingStackId
        {
            get;
            set;
        }
    }
}
