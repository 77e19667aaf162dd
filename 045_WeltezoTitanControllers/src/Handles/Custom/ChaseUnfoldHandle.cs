/*
 * Represents one step of an unfolded chase as a playback handle. It reuses
 * UnfoldedPlaybackStepHandle for source tracking and for Blind/ABLoaded, and adds only its own
 * name, path segment, XML node name and typed state info.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class ChaseUnfoldHandle : UnfoldedPlaybackStepHandle, IUnfoldHandle
  {
    private const string handleName = "UnfoldChaseCue";
    public const string XmlNodeName = "unfoldHandle";

    protected ChaseUnfoldHandle()
    {
    }

    public ChaseUnfoldHandle(string group, int page, int index, int cueId)
      : base(group, page, index, cueId)
    {
    }

    public ChaseUnfoldHandle(HandleGroup group, int index, int cueId)
      : base(group, index, cueId)
    {
    }

    public ChaseUnfoldHandle(ChaseUnfoldHandle handle)
      : base((UnfoldedPlaybackStepHandle) handle)
    {
    }

    public ChaseUnfoldHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    /// <summary>
    /// Returns null when the attached state info is not an UnfoldedChaseStepStateInfo, so callers
    /// must check it before use.
    /// </summary>
    public new UnfoldedChaseStepStateInfo Info => base.Info as UnfoldedChaseStepStateInfo;

    /// <summary>
    /// Creates a new handle of this same type at the given group, page and index, with the given
    /// cue id.
    /// </summary>
    public override PlaybackHandle NewMatchingPlaybackHandle(
      string group,
      int page,
      int index,
      int cueId)
    {
      return (PlaybackHandle) new ChaseUnfoldHandle(group, page, index, cueId);
    }

    public override string HandleName => "UnfoldChaseCue";

    /// <summary>
    /// Appends the handle name to the inherited path, so a base path P becomes P.UnfoldChaseCue.
    /// </summary>
    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "UnfoldChaseCue");

    public override string VirtualXmlNodeName => "unfoldHandle";
  }
}
