/*
 * Event arguments that carry one MenuDebugMessage, set through the property in the constructor and
 * replaceable later through its setter.
 */
using System;

namespace Weltezo.Menus.Debugger.Issues
{
    public class MenuDebugMessageArgs : EventArgs
    {
        MenuDebugMessage message;

        public MenuDebugMessageArgs(MenuDebugMessage message)
        {
            Message = message;
        }

        public MenuDebugMessage Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
