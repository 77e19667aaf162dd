/*
 * Error stating that a referenced menu group id could not be found, with the id quoted in the
 * text.
 */
namespace Weltezo.Menus.Debugger.Issues
{
    class MenuDebugGroupNotFound:MenuDebugError
    {
        public MenuDebugGroupNotFound(MenuDebugMessage parent,string referencedGroupId):base(parent,string.Format("A menu group with the id \"{0}\" could no be found.",referencedGroupId))
        {
            
        }
    }
}
