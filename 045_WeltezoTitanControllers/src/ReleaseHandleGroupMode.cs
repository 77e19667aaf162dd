/*
 * Release scopes for handle groups, valued 0 to 4 in declaration order.
 */
namespace Weltezo.Titan.Controllers
{
    public enum ReleaseHandleGroupMode
    {
        SpecifiedGroupAnyPage,
        SpecifiedGroupCurrentPage,
        SpecifedGroupExceptCurrentPage,
        AllLocationsExceptSpecifiedGroupCurrentPage,
        AllLocationsNotCurrentPage
    }
}
