/*
 * Flag bits for registry change notification, which combine; for example, Key | Value = 5.
 */
using System;

namespace Weltezo.General.Utilities {

    [Flags]
    public enum RegChangeNotifyFilter {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8,
    }
}
