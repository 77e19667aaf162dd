/*
 * Lets a module build the view model for an option, given setter and executor.
 */
namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    using Weltezo.Menus;

    internal interface IWpfAttributeModule : IAttributeModule
    {
        AttributeControlViewModel CreateViewModel(IAttributeEditorOption option, IControlManipulation setter, ContextExecutor executor);
    }
}
