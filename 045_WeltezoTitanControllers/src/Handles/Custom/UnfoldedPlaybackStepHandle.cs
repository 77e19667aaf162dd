/*
 * Base for playback handles that stand for one step of an unfolded playback. It keeps a reference
 * to the handle it was unfolded from and reads Blind and ABLoaded from that source's
 * UnfoldInfoPair.Playback instead of from its own state info.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public abstract class UnfoldedPlaybackStepHandle : PlaybackHandle, IUnfoldHandle
  {
    private Handle sourceHandle;

    protected UnfoldedPlaybackStepHandle()
    {
    }

    public UnfoldedPlaybackStepHandle(string group, int page, int index, int cueId)
      : base(group, page, index, cueId)
    {
    }

    public UnfoldedPlaybackStepHandle(HandleGroup group, int index, int cueId)
      : base(group, index, cueId)
    {
    }

    /// <summary>
    /// SourceHandle is not carried over by this constructor; assign it after copying.
    /// </summary>
    public UnfoldedPlaybackStepHandle(UnfoldedPlaybackStepHandle handle)
      : base((PlaybackHandle) handle)
    {
    }

    public UnfoldedPlaybackStepHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    public new UnfoldedPlaybackStepInfo Info => base.Info as UnfoldedPlaybackStepInfo;

    /// <summary>
    /// A plain reference with no event subscription, unlike the one in FixtureUnfoldHandle.
    /// </summary>
    public Handle SourceHandle
    {
      get => this.sourceHandle;
      set => this.sourceHandle = value;
    }

    public override bool Blind
    {
      get
      {
        // Returns false when there is no source, when the source's info is not an
        // UnfoldedPlaybackStepInfo, or when the pair has no playback; ABLoaded below follows the
        // same rule.
        if (this.SourceHandle != null)
        {
          UnfoldedPlaybackStepInfo info = this.SourceHandle.Info as UnfoldedPlaybackStepInfo;
          if (info != null && info.UnfoldInfoPair.Playback != null)
            return info.UnfoldInfoPair.Playback.Blind;
        }
        return false;
      }
    }

    public override bool ABLoaded
    {
      get
      {
        if (this.SourceHandle != null)
        {
          UnfoldedPlaybackStepInfo info = this.SourceHandle.Info as UnfoldedPlaybackStepInfo;
          if (info != null && info.UnfoldInfoPair.Playback != null)
            return info.UnfoldInfoPair.Playback.ABLoaded;
        }
        return false;
      }
    }
  }
}
