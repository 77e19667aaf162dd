/*
 * Error-level debug message. It copies menu id, item id and trace from a parent message and
 * replaces the text with its own.
 */
namespace Weltezo.Menus.Debugger.Issues
{
    public class MenuDebugError: MenuDebugMessage
    {
        public MenuDebugError(MenuDebugMessage parent,string message) : base(parent)
        {
            Message = message;
        }

        public override MessageLevel Level
        {
            get { return MessageLevel.Error; }
        }
    }
}
