/*
 * Disposable timeline drawing with settable render bounds and a Render call.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using System;
    using System.Windows;

    internal interface ITimelineVisual : IDisposable
    {
        Rect RenderBounds { get; set; }

        void Render();
    }
}
