/*
 * Flag set of keyboard modes, where AlphaNumeric equals Numeric combined with Alpha.
 */
using System;

namespace Weltezo.Menus.Keyboard
{
    [Flags]
    public enum KeyboardModes
    {
        None            = 0,
        Numeric         = 1,
        Alpha           = 2,
        AlphaNumeric    = 3,
        Input           = 4,
    }
}
