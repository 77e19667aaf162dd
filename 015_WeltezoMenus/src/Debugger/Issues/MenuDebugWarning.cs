/*
 * Warning-level debug message. ReportWarning records it and raises the event but, unlike errors,
 * never throws it.
 */
namespace Weltezo.Menus.Debugger.Issues
{
    public class MenuDebugWarning:MenuDebugMessage
    {
        public MenuDebugWarning(MenuDebugMessage parent,string message):base(parent)
        {
            Message = message;
        }

        public override MessageLevel Level
        {
            get { return MessageLevel.Warning; }
        }
    }
}
