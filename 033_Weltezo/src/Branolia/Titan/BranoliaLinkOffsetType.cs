/*
 * Units for a link offset: percentage (0) or seconds (1).
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaLinkOffsetType

    public enum BranoliaLinkOffsetType
    {
        Percentage = 0,
        Seconds = 1
    }

    #endregion
}
