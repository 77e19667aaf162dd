/*
 * Enumerations for media: file type, surface layer speed source, default surface resolution and
 * surface item type. Each one starts with None as its zero value, so an unset field of any of
 * these types reads as None.
 */
namespace Weltezo.Titan.Controllers.Media
{
    public enum MediaFileType
    {
        None,
        Image,
        Video
    }

    public enum TitanSurfaceLayerSpeedSource
    {
        None,
        BPM1,
        BPM2,
        BPM3,
        BPM4,
        BPM5,
        BPM6,
        BPM7,
        BPM8,
        Rate1,
        Rate2,
        Rate3,
        Rate4
    }

    public enum TitanSurfaceDefaultResolutions
    {
        None,
        Resolution640x480,
        Resolution1280x720,
        Resolution1280x960,
        Resolution1920x1080,
        Resolution2048x1152,
        Resolution3840x2160,
        Resolution4096x2304,
        Resolution7680x4320
    }

    public enum TitanSurfaceItemType
    {
        None,
        Screen,
        ModularLED,
        Projector,
        Layer
    }
}
