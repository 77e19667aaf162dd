/*
 * Names the kinds of media event and serves as the type argument of the media notification
 * contract.
 */
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Media.Events;


namespace Weltezo.Acw.Ai.Events
{
    public enum MediaEvents
    {
        UploadUpdate,
        UploadComplete,
        UploadCancelled,
        SurfaceChanged,
        MediaServerAdded,
        MediaServerRemoved,
        SingleServerMediaBankUpdate,
    }
}
