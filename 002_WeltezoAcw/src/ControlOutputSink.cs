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
        /// <summary>
        /// No other sink: the control goes out as plain DMX.
        /// </summary>
        Off = Dmx
    }
}
