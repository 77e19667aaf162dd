/*
 * Five workspace origins; the zero default is User, not the member named Default.
 */
namespace Weltezo.Screens.Layout.Stack
{
    public enum WorkspaceOrigin
    {
        User = 0,
        Factory = 1,
        Shutdown = 2,
        Default = 3,
        UserFactory = 4,
    }
}
