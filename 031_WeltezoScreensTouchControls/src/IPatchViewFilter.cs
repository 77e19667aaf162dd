/*
 * Predicate telling the patch view whether a handle view model is filtered.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.Screens.Touch.ViewModels;

    public interface IPatchViewFilter
    {
        bool IsFiltered(HandleViewModel model);
    }
}
