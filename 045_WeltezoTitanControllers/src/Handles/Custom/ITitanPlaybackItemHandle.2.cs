/*
 * An int-keyed Titan item handle that also exposes a playback id and a description.
 */
using System;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public interface ITitanPlaybackItemHandle : ITitanItemHandle, ITitanItemHandle<int>
    {
        int PlaybackId { get; }
        String Description { get; }
    }

}
