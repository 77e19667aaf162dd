using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Commands shared by several screens (the skin's filter and user buttons send them; each
    /// screen binds its own handler).
    /// </summary>
    public static class GlobalUICommands
    {
        public static readonly RoutedUICommand SetFixtureTypeFilter = new RoutedUICommand("Set Fixture Type Filter", "SetFixtureTypeFilter", typeof(GlobalUICommands));

        public static readonly RoutedUICommand SetAttributeFilter = new RoutedUICommand("Set Attribute Filter", "SetAttributeFilter", typeof(GlobalUICommands));

        public static readonly RoutedUICommand SelectUser = new RoutedUICommand("Select User", "SelectUser", typeof(GlobalUICommands));
    }
}
