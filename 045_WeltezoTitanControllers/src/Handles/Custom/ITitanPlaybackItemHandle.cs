/*
 * Playback item handle: a Titan ID plus playback ID and description.
 */
namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public interface ITitanPlaybackItemHandle : ITitanItemHandle, ITitanItemHandle<int>
    {
        int PlaybackId { get; }
        string Description { get; }
    }
}
