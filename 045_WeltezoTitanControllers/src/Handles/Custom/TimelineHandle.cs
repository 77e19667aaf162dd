/*
 * Handle for a timeline that defaults to the Playbacks assign group and gives access to the
 * timeline's timer through its state info.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;
using System.Xml;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class TimelineHandle : TitanItemHandle<TimelineHandle, TimelineStateInfo>
  {
    private const string defaultAssignGroup = "Playbacks";
    private const string handleName = "Timeline";
    public const string XmlNodeName = "timelineHandle";

    protected TimelineHandle()
    {
    }

    public TimelineHandle(string group, int page, int index, int timelineId)
      : base(group, page, index, timelineId)
    {
    }

    public TimelineHandle(HandleGroup group, int index, int timelineId)
      : base(group, index, timelineId)
    {
    }

    public TimelineHandle(HandleController handleController, XmlNode node)
      : base(handleController, node)
    {
    }

    public TimelineHandle(TimelineHandle handle)
      : base(handle)
    {
    }

    public TimelineHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    /// <summary>
    /// Uses the same Playbacks default group string as PlaybackHandle.
    /// </summary>
    public override string DefaultAssignGroup => "Playbacks";

    public override string HandleName => "Timeline";

    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "Timeline");

    public override string VirtualXmlNodeName => "timelineHandle";

    /// <summary>
    /// Null when no state info is attached.
    /// </summary>
    public TimerHandle TimerHandle => this.Info == null ? (TimerHandle) null : this.Info.Timer;

    /// <summary>
    /// Each link from the timer handle to its info and inner info is checked, so a missing link
    /// reads as not running instead of throwing.
    /// </summary>
    public bool TimerIsRunning => this.TimerHandle != null && this.TimerHandle.Info != null && this.TimerHandle.Info.Info != null && this.TimerHandle.Info.Info.IsRunning;
  }
}
