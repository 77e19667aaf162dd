/*
 * Playback handle named Unknown Playback. Its id constructor places it in the Unassigned group at
 * page 0, index 0.
 */
using Weltezo.Acw.Titan.Handles;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class UnknownPlaybackHandle : PlaybackHandle
  {
    private const string handleName = "Unknown Playback";
    public const string XmlNodeName = "unknownPlaybackHandle";

    protected UnknownPlaybackHandle()
    {
    }

    public UnknownPlaybackHandle(int playbackId)
      : base("Unassigned", 0, 0, playbackId)
    {
    }

    public UnknownPlaybackHandle(UnknownPlaybackHandle handle)
      : base((PlaybackHandle) handle)
    {
    }

    public UnknownPlaybackHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    public override string HandleName => "Unknown Playback";

    /// <summary>
    /// A base path P becomes P.Unknown Playback, space included.
    /// </summary>
    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "Unknown Playback");

    public override string VirtualXmlNodeName => "unknownPlaybackHandle";

    public override PlaybackHandle NewMatchingPlaybackHandle(
      string group,
      int page,
      int index,
      int cueId)
    {
      // Ignores the requested group, page and index and keeps only the cue id, so matched copies
      // also land in Unassigned at page 0, index 0.
      return (PlaybackHandle) new UnknownPlaybackHandle(cueId);
    }
  }
}
