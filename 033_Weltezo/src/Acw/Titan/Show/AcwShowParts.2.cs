/*
 * Flags selecting show parts, one bit each; All combines the five bits, 0x1F or 31.
 */
namespace Weltezo.Acw.Titan.Show
{
    using System;

    [Flags]
    public enum AcwShowParts
    {
        DmxSettings = 0x0001,

        UserSettings = 0x0002,

        Fixtures = 0x0004,

        Playbacks = 0x0008,

        SharedDfeData = 0x0010,

        All = DmxSettings | UserSettings | Fixtures | Playbacks | SharedDfeData
    }
}
