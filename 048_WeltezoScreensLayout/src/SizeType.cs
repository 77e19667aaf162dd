/*
 * Enumerates four ways a layout size can be specified.
 */
namespace Weltezo.Screens.Layout
{
    public enum SizeType
    {
        /// <summary>
        /// Being first, this is value zero, so an unset SizeType field reads as Default.
        /// </summary>
        Default,
        Absolute,
        Percent,
        AutoSize
    }
}
