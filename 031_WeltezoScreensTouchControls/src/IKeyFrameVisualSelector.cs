/*
 * Selector whose GetDrawingVisual hides the base one and returns key-frame visuals.
 */
namespace Weltezo.Screens.Touch.Controls
{
    internal interface IKeyFrameVisualSelector : ITimelineVisualSelector
    {
        new ITimelineKeyFrameVisual GetDrawingVisual(object item);
    }
}
