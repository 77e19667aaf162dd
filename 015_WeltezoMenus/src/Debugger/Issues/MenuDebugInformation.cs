/*
 * Information-level debug message that takes location and trace from a parent message and carries
 * its own text.
 */
namespace Weltezo.Menus.Debugger.Issues
{
    public class MenuDebugInformation:MenuDebugMessage
    {
        public MenuDebugInformation(MenuDebugMessage parent,string message):base(parent)
        {
            Message = message;
        }

        public override MessageLevel Level
        {
            get { return MessageLevel.Information; }
        }
    }
}
