/*
 * Callback that passes one PlaybackCueStateInfo.
 */
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    public delegate void PlaybackCueSetHandler(PlaybackCueStateInfo cueInfo);
}
