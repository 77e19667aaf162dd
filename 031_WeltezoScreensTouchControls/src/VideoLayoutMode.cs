/*
 * Video layouts: single, quad, double, scrolling single, landscape, or portrait.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum VideoLayoutMode
    {
        Single = 0,
        Quad = 1,
        Double = 2,
        SingleScroll = 3,
        Landscape = 4,
        Portrait = 5
    }
}
