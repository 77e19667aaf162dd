/*
 * Release override choices numbered 0 to 5; None is the default.
 */
namespace Weltezo.Branolia.Titan
{
    #region Release
    public enum BranoliaReleaseOverride
    {
        None = 0,
        NoneWithHome = 1,
        On = 2,
        Off = 3,
        HTP = 4,
        OnWithHome = 5
    }
    #endregion
}
