/*
 * Predicate telling a view whether a given fixture handle is filtered.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using Titan.Controllers.Handles.Custom;

    public interface IFixtureHandleViewFilter
    {
        bool IsFiltered(FixtureHandle handle);
    }
}
