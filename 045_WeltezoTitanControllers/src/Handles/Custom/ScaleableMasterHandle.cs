/*
 * Master handle variant that adds a nullable TapTime and reports its own name, path segment and
 * XML node name; MasterHandle supplies everything else.
 */
using System;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class ScaleableMasterHandle : MasterHandle
  {
    private const string handleName = "Scaleable";
    private DateTime? tapTime;
    /// <summary>
    /// The XML node name differs from HandleName, so saved data and the handle path use separate
    /// strings.
    /// </summary>
    public const string XmlNodeName = "rateMasterHandle";

    public ScaleableMasterHandle()
    {
    }

    public ScaleableMasterHandle(
      string group,
      int page,
      int index,
      AcwMaster type,
      int masterId)
      : base(group, page, index, type, masterId)
    {
    }

    public ScaleableMasterHandle(string group, int page, int index, int titanId)
      : base(group, page, index, titanId)
    {
    }

    public ScaleableMasterHandle(HandleController controller, XmlNode node)
      : base(controller, node)
    {
    }

    public ScaleableMasterHandle(ScaleableMasterHandle handle)
      : base((MasterHandle) handle)
    {
    }

    public ScaleableMasterHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    public override string HandleName => "Scaleable";

    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "Scaleable");

    /// <summary>
    /// Null until set. This class neither reads it nor writes it to XML, so its meaning rests with
    /// callers.
    /// </summary>
    public DateTime? TapTime
    {
      get => this.tapTime;
      set => this.tapTime = value;
    }

    public override string VirtualXmlNodeName => "rateMasterHandle";
  }
}
