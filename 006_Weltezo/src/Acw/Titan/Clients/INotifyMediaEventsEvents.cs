/*
 * Media events: upload progress, completion and cancellation, plus a separate TitanSurfaceChanged
 * event, each with its own typed arguments.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyMediaEventsEvents {
        event EventHandler<MediaUploadUpdateEventArgs> MediaUploadUpdate;
        event EventHandler<MediaUploadCompleteEventArgs> MediaUploadComplete;
        event EventHandler<MediaUploadCancelledEventArgs> MediaUploadCancelled;
        event EventHandler<TitanSurfaceChangedEventArgs> TitanSurfaceChanged;
    }
}
