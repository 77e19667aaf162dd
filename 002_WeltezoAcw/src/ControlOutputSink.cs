/*
 * Names the outputs that control data can be routed to. The unnumbered members take 0 to 10, so
 * Internal = 11 and the explicit values after it continue that run.
 */
namespace Weltezo.Acw
{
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
        Dimmer = 14
    }
}
