using System;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Where a control level comes from and the state it is in; None marks a level slot that holds
    /// no value.
    /// </summary>
    [Flags]
    public enum ControlValueSource
    {
        None = 0,
        Programmer = 1,
        Off = 2,
        On = 4,
        XFade = 8,
        EffectBlocked = 16,
        EffectUnblocked = 32,
        Override = 64,
        PixelMap = 128,
        MA1Programmer = 256,
        MA2Programmer = 512,
        NotFound = 1024,
        TrackingBlocked = 2048
    }
}
