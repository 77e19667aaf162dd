/*
 * Contract for anything that can carry out a ScrollRequest passed to Scroll.
 */
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Layout.Scrolling
{
    public interface IScrollable
    {
        void Scroll(ScrollRequest request);
    }
}
