/*
 * Combinable font style flags; Regular is 0, so Bold|Italic is 3.
 */
namespace Weltezo.Titan.PixelMapper.Info
{
    using System;

    [Flags]
    public enum PixelMapperFontStyle
    {
        Regular = 0,

        Bold = 0x01,

        Italic = 0x02,

        Underline = 0x04,

        Strikeout = 0x08
    }
}
