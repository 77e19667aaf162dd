/*
 * Warning, not an error, stating that a referenced menu id is missing, with the id quoted in the
 * text.
 */
namespace Weltezo.Menus.Debugger.Issues
{
    class MenuDebugMenuNotFound:MenuDebugWarning
    {
        public MenuDebugMenuNotFound(MenuDebugMessage parent, string referencedMenuId)
            : base(parent, string.Format("Unable to find the referenced menu \"{0}\".", referencedMenuId))
        {
            
        }
    }
}
