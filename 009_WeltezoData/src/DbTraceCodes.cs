/*
 * Gives do and undo trace entries the fixed numeric codes 100 and 101.
 */
namespace Weltezo.Data
{
    internal enum DbTraceCodes
    {
        Do = 100,
        Undo = 101
    }
}
