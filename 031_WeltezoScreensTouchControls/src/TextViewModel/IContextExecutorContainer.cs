/*
 * Receives the menu system to use: context executor, icon controller and wheel count.
 */
namespace Weltezo.Screens.Touch.Controls.TextViewModel
{
    using Weltezo.Menus;
    using Titan.Controllers.Console;

    internal interface IContextExecutorContainer
    {
        void SetMenuSystem(ContextExecutor menuEvents, WpfIconController icons, int wheelCount);
    }
}
