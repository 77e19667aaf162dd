/*
 * Lists surface kinds as COM-visible integers, with Undefined at -1. The explicit values must stay
 * fixed for COM callers.
 */
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai {
    [ComVisible(true)]
    [GuidAttribute("CF407F0D-EE52-4815-B155-B6EF796FF58F")]
    public enum TitanSurfaceType {
        Undefined = -1,

        Screen = 0,
        ModularLED = 1,
        Projector = 2,
        Prism = 3,
        Video3d512x512 = 4,
        PrototypePrism = 5,
    }


}
