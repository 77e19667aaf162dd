/*
 * Two outcome codes: None (0), which is the default, and EmptyShape (1).
 */
namespace Weltezo.Titan.Controllers
{
    public enum AddRemoveFixtureError
    {
        None,
        EmptyShape
    }
}
