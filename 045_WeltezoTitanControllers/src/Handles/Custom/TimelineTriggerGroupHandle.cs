/*
 * Handle for a timeline trigger group. Beyond its identifiers, it only sets the default assign
 * group to Timeline, and each constructor passes its arguments straight to TitanItemHandle.
 */
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class TimelineTriggerGroupHandle : TitanItemHandle<TimelineTriggerGroupHandle, TimelineTriggerGroupStateInfo>
  {
    private const string defaultAssignGroup = "Timeline";
    private const string handleName = "TimelineTriggerGroup";
    /// <summary>
    /// Node name used for XML, kept separate from the TimelineTriggerGroup handle name.
    /// </summary>
    public const string XmlNodeName = "timelineTriggerGroupHandle";

    protected TimelineTriggerGroupHandle()
    {
    }

    public TimelineTriggerGroupHandle(string group, int page, int index, int titanId)
      : base(group, page, index, titanId)
    {
    }

    public TimelineTriggerGroupHandle(HandleGroup group, int index, int titanId)
      : base(group, index, titanId)
    {
    }

    public TimelineTriggerGroupHandle(HandleController handleController, XmlNode node)
      : base(handleController, node)
    {
    }

    public TimelineTriggerGroupHandle(TimelineTriggerGroupHandle handle)
      : base(handle)
    {
    }

    public TimelineTriggerGroupHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    public override string DefaultAssignGroup => "Timeline";

    public override string HandleName => "TimelineTriggerGroup";

    /// <summary>
    /// A base path P becomes P.TimelineTriggerGroup.
    /// </summary>
    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "TimelineTriggerGroup");

    public override string VirtualXmlNodeName => "timelineTriggerGroupHandle";
  }
}
