/*
 * Internal contract for receiving the list of selected playback handles.
 */
using Weltezo.Titan.Controllers.Handles.Custom;

using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
    internal interface IPlaybackSelectionClient
    {
        void SetSelectedPlaybacks(List<PlaybackHandle> playbacks);
    }
}
