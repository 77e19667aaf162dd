/*
 * How media-server images fit their output: none, letterbox, crop or stretch.
 */
namespace Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer.ImageControl
{
    public enum MediaServerAspectMode
    {
        None = 0,
        Letterbox = 1,
        Crop = 2,
        Stretch = 3
    }
}
