/*
 * Represents one step of an unfolded cue list as a playback handle. It keeps the
 * UnfoldedPlaybackStepHandle behaviour and supplies its own handle name, path segment, XML node
 * name and cue-list-typed state info.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class CueListUnfoldHandle : UnfoldedPlaybackStepHandle, IUnfoldHandle
  {
    private const string handleName = "UnfoldCueListCue";
    public const string XmlNodeName = "unfoldCueListHandle";

    protected CueListUnfoldHandle()
    {
    }

    public CueListUnfoldHandle(string group, int page, int index, int cueId)
      : base(group, page, index, cueId)
    {
    }

    public CueListUnfoldHandle(HandleGroup group, int index, int cueId)
      : base(group, index, cueId)
    {
    }

    public CueListUnfoldHandle(CueListUnfoldHandle handle)
      : base((UnfoldedPlaybackStepHandle) handle)
    {
    }

    public CueListUnfoldHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    /// <summary>
    /// The as cast yields null when the state info is of another type, so check the result before
    /// reading it.
    /// </summary>
    public new UnfoldedCueListStepStateInfo Info => base.Info as UnfoldedCueListStepStateInfo;

    /// <summary>
    /// Keeps subclass identity: the new handle is a CueListUnfoldHandle at the requested group,
    /// page, index and cue id.
    /// </summary>
    public override PlaybackHandle NewMatchingPlaybackHandle(
      string group,
      int page,
      int index,
      int cueId)
    {
      return (PlaybackHandle) new CueListUnfoldHandle(group, page, index, cueId);
    }

    public override string HandleName => "UnfoldCueListCue";

    /// <summary>
    /// A base path P becomes P.UnfoldCueListCue.
    /// </summary>
    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "UnfoldCueListCue");

    public override string VirtualXmlNodeName => "unfoldCueListHandle";
  }
}
