/*
 * Error stating that a menu stack id could not be found, with the id quoted in the text.
 */
namespace Weltezo.Menus.Debugger.Issues
{
    class MenuDebugStackNotFound:MenuDebugError
    {
        public MenuDebugStackNotFound(MenuDebugMessage parent, string referencedStackId)
            : base(parent, string.Format("A menu stack with the id \"{0}\" could no be found.", referencedStackId))
        {
        }
    }
}
