namespace Weltezo.General.IconLibrary
{
    /// <summary>
    /// Scaling options for an icon. The values are explicit so they do not change if members are
    /// reordered.
    /// </summary>
    public enum IconScalingMode : int
    {
        /// <summary>
        /// Performs no scaling
        /// </summary>
        None = 0,

        /// <summary>
        /// Scales while keeping the ratio of width to height.
        /// </summary>
        Letterbox = 1,

        Fill = 2,

        Stretch = 3
    }
}
