using System;

namespace Weltezo.Menus.Debugger.Issues
{
    /// <summary>
    /// Derives from ApplicationException so that an error can be thrown as it is. Hides the base
    /// Message with a property of its own.
    /// </summary>
    public class MenuDebugMessage:ApplicationException
    {
        private int lineNumber;

        private int linePosition;

        private string sourceMenu = string.Empty;

        private string itemName = string.Empty;

        private string message = string.Empty;

        private string menuTrace = string.Empty;

        public MenuDebugMessage(string menuId,int lineNumber)
	    {
            MenuId = menuId;
            LineNumber = lineNumber;
            MenuTrace = "menu: " + menuId;
	    }

        /// <summary>
        /// Copies the ids, message and trace but not the line number or position, so derived
        /// messages have line 0.
        /// </summary>
        public MenuDebugMessage(MenuDebugMessage parent)
        {
            MenuId = parent.MenuId;
            ItemId = parent.ItemId;
            Message = parent.Message;
            MenuTrace = parent.MenuTrace;
        }

        /// <summary>
        /// The trace grows as a chain from the innermost element out. Example: a menuItem "ok" in
        /// menu "m" gives "menuItem: ok in\nmenu: m".
        /// </summary>
        public MenuDebugMessage(MenuDebugMessage parent, string menuItemType,string menuItemId)
	    {
            MenuId = parent.MenuId;
            ItemId = menuItemId;

            MenuTrace = string.Format("{0}: {1} in\n{2}", menuItemType, menuItemId,parent.MenuTrace);

        }

        /// <summary>
        /// Gets or sets the menu id.
        /// </summary>
        /// <value>The menu id.</value>
        public string MenuId
        {
            get { return sourceMenu; }
            set { sourceMenu = value; }
        }

        /// <summary>
        /// Gets or sets the menu item id.
        /// </summary>
        /// <value>The item id.</value>
        public string ItemId
        {
            get { return itemName; }
            set { itemName = value; }
        }

        /// <summary>
        /// Gets or sets the line number.
        /// </summary>
        /// <value>The line number.</value>
        public int LineNumber
        {
            get { return lineNumber; }
            set { lineNumber = value; }
        }

        /// <summary>
        /// Gets or sets the line position.
        /// </summary>
        /// <value>The line position.</value>
        public int LinePosition
        {
            get { return linePosition; }
            set { linePosition = value; }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Gets the level.
        /// </summary>
        /// <value>The level.</value>
        public virtual MessageLevel Level
        {
            get { return MessageLevel.None; }
        }

        /// <summary>
        /// Gets or sets the menu trace.
        /// </summary>
        /// <value>The menu trace.</value>
        public string MenuTrace
        {
            get { return menuTrace; }
            set { menuTrace = value; }
        }

        /// <summary>
        /// A single shared instance; reporting does not copy it, so code that changes it affects
        /// every later use.
        /// </summary>
        private static MenuDebugMessage root = new MenuDebugMessage("Root", 0);

        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <value>The root.</value>
        public static MenuDebugMessage Root
        {
            get { return root; }
        }
    }
}
