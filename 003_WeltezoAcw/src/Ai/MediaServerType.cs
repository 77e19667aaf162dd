/*
 * Lists media server models as COM-visible integers, with Undefined at -1. The explicit numbers
 * are what COM callers see, so existing entries must not be renumbered.
 */
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai {
    [ComVisible(true)]
    [GuidAttribute("168A2777-657D-4195-A91C-AFB31E5E3BD7")]
    public enum MediaServerType {
        Undefined = -1,
        Custom = 0,
        AiT4 = 1,
        AiT8 = 2,
        AiS4 = 3,
        AiS6 = 4,
        AiS8 = 5,
        AiR4 = 6,
        AiR6 = 7,
        AiR8 = 8,
        AiInfinity4 = 9,
        AiInfinity8 = 10,
        AiInfinity_EX4 = 11,
        AiInfinity_EX8 = 12,
        AiQ3 = 13,
        Prism = 14
    }
}
