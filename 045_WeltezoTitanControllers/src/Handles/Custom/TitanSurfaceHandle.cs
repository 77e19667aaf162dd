/*
 * Handle for a Titan surface, keyed by surface id. It reports CanBeReleased as false and exposes a
 * public SynergySettingsSelection string constant.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class TitanSurfaceHandle : TitanItemHandle<TitanSurfaceHandle, TitanSurfaceStateInfo>
  {
    public const string SynergySettingsSelection = "SynergySettingsSelection";
    private const string handleName = "TitanSurface";
    public const string XmlNodeName = "titanSurfaceHandle";

    protected TitanSurfaceHandle()
    {
    }

    public TitanSurfaceHandle(string group, int page, int index, int titanSurfaceId)
      : base(group, page, index, titanSurfaceId)
    {
    }

    public TitanSurfaceHandle(TitanSurfaceHandle sourceHandle)
      : base(sourceHandle)
    {
    }

    public TitanSurfaceHandle(AcwHandle sourceHandle, HandleController controller)
      : base(sourceHandle, controller)
    {
    }

    public override string HandleName => "TitanSurface";

    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "TitanSurface");

    public override string VirtualXmlNodeName => "titanSurfaceHandle";

    /// <summary>
    /// Always false, whatever the handle's state.
    /// </summary>
    public override bool CanBeReleased => false;
  }
}
