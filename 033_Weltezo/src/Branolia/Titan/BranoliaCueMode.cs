namespace Weltezo.Branolia.Titan
{
    #region BranoliaCueMode

    public enum BranoliaCueMode
    {
        /// <summary>
        /// None is -1, so default(BranoliaCueMode) is Mode0, not None.
        /// </summary>
        None                = -1,
        Mode0               = 0,
        Mode1               = 1,
        Mode2               = 2,
        Mode3               = 3,

        ModePalette         = 1001,
        ModeCueList         = 1002,
        ModeChase           = 1003
    }

    #endregion
}
