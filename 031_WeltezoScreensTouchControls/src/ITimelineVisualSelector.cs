/*
 * Maps a timeline item object to the visual that draws it.
 */
namespace Weltezo.Screens.Touch.Controls
{
    internal interface ITimelineVisualSelector
    {
        ITimelineVisual GetDrawingVisual(object item);
    }
}
