namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Playback state.
    /// </summary>
    public class ImportPlaybackStateInfo : PlaybackStateInfo
    {

    }
}
