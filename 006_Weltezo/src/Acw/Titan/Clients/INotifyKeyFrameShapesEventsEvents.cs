/*
 * Event contract reporting a key frame shape state change through
 * KeyFrameShapeStateChangedEventArgs.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyKeyFrameShapesEventsEvents {
        event EventHandler<KeyFrameShapeStateChangedEventArgs> KeyFrameShapeStateChanged;
    }
}
