/*
 * Debug pass for a menu error handler. The container is keyed by the handled exception name, and
 * Pass checks the handler's action as an event under a message named after that exception, using
 * an empty group list.
 */
using System;
using Weltezo.Menus.Debugger.Issues;
using System.Collections.Generic;

namespace Weltezo.Menus.Debugger
{
    class MenuErrorHandlerDebugContainer:MenuClassDebugContainer
    {
        protected MenuErrorHandler item;

        public MenuErrorHandlerDebugContainer(MenuManager manager,MenuErrorHandler item):base(manager,item.HandledExceptionName)
        {
            this.item = item;
        }

        public override void Pass()
        {
            MenuDebugMessage message = new MenuDebugMessage(item.HandledExceptionName, 0);
            PassEvent(message,item.Action,new List<GroupMenuItem>());
        }
    }
}
