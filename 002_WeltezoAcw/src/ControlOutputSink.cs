namespace Weltezo.Acw
{
    /// <summary>
    /// Destination a control output is routed to.
    /// </summary>
    public enum ControlOutputSink
    {
        Dmx,
        ShapeEngine,
        PixelMapper,
        Media,
        FindFixture,
        Unreachable,
        Winamp,
        AIMediaSystem,
        TitanMedia,
        MediaEngine,
        Universe1,
        Internal = 11,
        OutputOffline_Monitor = 12,
        MSEx = 13,
        Dimmer = 14,
        DMX512 = Dmx,
        /// <summary>
        /// Patched to a DMX output of the hardware.
        /// </summary>
        Hardware = Dmx,
        WinchAMP = Winamp,
        /// <summary>
        /// No other sink: the control goes out as plain DMX.
        /// </summary>
        Off = Dmx
    }
}
