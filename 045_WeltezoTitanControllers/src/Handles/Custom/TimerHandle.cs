/*
 * Handle for a timer, keyed by Titan id, with its own handle name, path segment and XML node name.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class TimerHandle : TitanItemHandle<TimerHandle, TimerStateInfo>
  {
    private const string handleName = "Timer";
    public const string XmlNodeName = "timerHandle";

    protected TimerHandle()
    {
    }

    /// <summary>
    /// A handle built from only an id starts in the Unassigned group.
    /// </summary>
    public TimerHandle(int titanId)
      : base(titanId)
    {
      this.Group = "Unassigned";
    }

    /// <summary>
    /// Takes the id first, unlike the base constructor, which receives it last.
    /// </summary>
    public TimerHandle(int titanId, string group, int page, int index)
      : base(group, page, index, titanId)
    {
    }

    public TimerHandle(TimerHandle handle)
      : base(handle)
    {
    }

    public TimerHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    public override string HandleName => "Timer";

    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "Timer");

    public override string VirtualXmlNodeName => "timerHandle";
  }
}
