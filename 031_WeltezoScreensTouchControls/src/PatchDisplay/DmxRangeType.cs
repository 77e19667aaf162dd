/*
 * Kinds of DMX range in the patch display: normal, free, or line break.
 */
namespace Weltezo.Screens.Touch.Controls.PatchDisplay
{
    public enum DmxRangeType
    {
        Normal = 0,
        Free = 1,
        LineBreak = 2
    }
}
