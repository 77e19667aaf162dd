/*
 * Handle for a track, keyed by track id, that reports it cannot be released.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class TrackHandle : TitanItemHandle<TrackHandle, TrackStateInfo>
  {
    private const string handleName = "Track";
    public const string XmlNodeName = "trackHandle";

    protected TrackHandle()
    {
    }

    /// <summary>
    /// Sets TitanId again from the source's TrackId after the base copy.
    /// </summary>
    public TrackHandle(TrackHandle handle)
      : base(handle)
    {
      this.TitanId = handle.TrackId;
    }

    public TrackHandle(AcwHandle handle)
      : base(handle)
    {
    }

    /// <summary>
    /// Uses the parameterless base constructor, then sets the id and places the handle in the
    /// Unassigned group.
    /// </summary>
    public TrackHandle(int trackId)
    {
      this.TitanId = trackId;
      this.Group = "Unassigned";
    }

    public int TrackId => this.TitanId;

    public override string HandleName => "Track";

    public override bool CanBeReleased => false;

    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "Track");

    public override string VirtualXmlNodeName => "trackHandle";
  }
}
