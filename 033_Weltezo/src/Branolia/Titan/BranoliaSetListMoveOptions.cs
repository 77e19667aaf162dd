/*
 * Where a moved set list item goes: before (0) or after (1).
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaSetListMoveOptions

    public enum BranoliaSetListMoveOptions
    {
        InsertBefore = 0,
        InsertAfter = 1,
    }

    #endregion
}
