/*
 * Defines two chase enums: a three-way global link setting whose default is NotUsed, and a play
 * order numbered 0 to 4 from Forwards to Empty.
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaChaseGlobalLink

    public enum BranoliaChaseGlobalLink
    {
        NotUsed,
        On,
        Off
    }

    #endregion

    #region PlayOrder

    public enum BranoliaChasePlayOrder
    {
        Forwards        = 0,
        Backwards       = 1,
        Bounce          = 2,
        Random          = 3,
        Empty           = 4
    }

    #endregion
}
