/*
 * Bit flags selecting location components; values combine, so X | Y is 3.
 */
using System;

namespace Weltezo.Acw
{
    [Flags]
    public enum LocationDimension : byte
    {
        X = 1,
        Y = 2,
        Z = 4,
        Angle = 8,
        SubLocationScale = 16
    }
}
