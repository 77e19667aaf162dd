/*
 * Font style bit flags; Regular is 0, so Bold with Italic gives 3.
 */
using System;

namespace Weltezo.Titan.PixelMapper.Info
{
    [Flags]
    public enum PixelMapperFontStyle
    {
        Regular = 0,
        Bold = (1 << 0),
        Italic = (1 << 1),
        Underline = (1 << 2),
        Strikeout = (1 << 3)
    }
}
