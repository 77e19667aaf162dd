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
        /// <summary>
        /// Adjusters is 3 (1|2) and All is 7, so test single flags with a mask or HasFlag rather
        /// than with equality.
        /// </summary>
        Adjusters = Border | ResizeHandles,
        All = Border | ResizeHandles | Selected,
        /// <summary>
        /// The layout overlay decorations WindowStack picks: Quick for quick draw, Adjust for
        /// adjusting, AdjustWithTitle for the active window.
        /// </summary>
        Quick = 8,
        Adjust = 16,
        AdjustWithTitle = 32,
    }
}
