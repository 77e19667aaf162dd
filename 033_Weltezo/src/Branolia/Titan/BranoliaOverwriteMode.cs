/*
 * Overwrite modes numbered 0 to 4, with OverwriteModeNone as the zero default.
 */
namespace Weltezo.Branolia.Titan
{
    #region OverwriteMode

    public enum BranoliaOverwriteMode
    {
        OverwriteModeNone               = 0,
        OverwriteModeMerge              = 1,
        OverwriteModeReplace            = 2,
        OverwriteModeMergeExisting		= 3,
        OverwriteReplaceByFixture		= 4
    }

    #endregion
}
