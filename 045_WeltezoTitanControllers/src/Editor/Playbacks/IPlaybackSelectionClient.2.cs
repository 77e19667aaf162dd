/*
 * Internal interface whose only member is a write-only SelectedPlayback setter that takes a
 * PlaybackHandle.
 */
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
    internal interface IPlaybackSelectionClient
    {
        PlaybackHandle SelectedPlayback { set; }
    }
}
