/*
 * Effect editor view: a single key frame or the whole timeline.
 */
namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    public enum ViewMode
    {
        SingleKeyFrame = 0,
        Timeline = 1
    }
}
