/*
 * Handle for a set list, keyed by its Titan id and exposed as SetListId, with its own handle name,
 * path segment and XML node name.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class SetListHandle : TitanItemHandle<SetListHandle, SetListStateInfo>
  {
    private const string handleName = "SetList";
    public const string XmlNodeName = "setListHandle";

    protected SetListHandle()
    {
    }

    /// <summary>
    /// A handle built from only an id starts in the Unassigned group.
    /// </summary>
    public SetListHandle(int setListId)
      : base(setListId)
    {
      this.Group = "Unassigned";
    }

    public SetListHandle(SetListHandle handle)
      : base(handle)
    {
    }

    public SetListHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    public int SetListId => this.TitanId;

    public override string HandleName => "SetList";

    /// <summary>
    /// A base path P becomes P.SetList.
    /// </summary>
    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "SetList");

    public override string VirtualXmlNodeName => "setListHandle";
  }
}
