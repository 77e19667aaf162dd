/*
 * Flags for show file formats; Both is Binary|XML, 3, and excludes c2p.
 */
namespace Weltezo.Acw.Titan.Show
{
    using System;

    [Flags]
    public enum AcwTitanShowFileType
    {
        Unknown = 0, 

        Binary = 0x0001,

        XML = 0x0002,

        c2p = 0x0004,

        Both = Binary | XML
    }
}
