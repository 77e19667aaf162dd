/*
 * Bit flags for window decorations; Adjusters (3) combines Border and ResizeHandles, and All (7)
 * adds Selected to them.
 */
using System;

namespace Weltezo.Screens.Layout
{
    [Flags]
    public enum LayoutDecorations
    {
        Off = 0,
        Border = 1,
        ResizeHandles = 2,
        Selected = 4,
        Adjusters = 3,
        All = 7
    }
}
