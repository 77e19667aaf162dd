/*
 * Lists seven transaction kinds with explicit integer values from 0 to 6.
 */
namespace Weltezo.Data
{
    public enum TransactionType
    {
        User = 0,
        System = 1,
        Undo = 2,
        Fragment = 3,
        Committed = 4,
        Abandoned = 5,
        Blocked = 6
    }
}
