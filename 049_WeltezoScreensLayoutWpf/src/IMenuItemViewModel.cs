namespace Weltezo.Screens.Layout.Wpf
{
    /// <summary>
    /// A view model type for building a user interface showing a set of types that can
    /// be instantiated from the configuration system, and allowing their instantiation and activation.
    /// </summary>
    public interface IMenuItemViewModel
    {
        /// <summary>
        /// Gets the typeid of the menu item.  This is a unique type derived from the Name, Id and Type properties,
        /// used to reference the menu item when it is present in a menu.
        /// </summary>
        string GetTypeId();
    }
}
