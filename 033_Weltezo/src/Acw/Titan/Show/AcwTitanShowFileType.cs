/*
 * Show file kinds as bit flags; Both combines Binary and XML, giving 3.
 */
using System;

namespace Weltezo.Acw.Titan.Show
{
    [Flags]
    public enum AcwTitanShowFileType
    {
        Unknown = 0,

        Binary = 1,

        XML = 2,

        c2p = 4,

        Both = Binary | XML,
        NotShowFile = 8,
        Titan = 16,
        Object3DShow = 32,
        AutoSave = 64,
    }
}
