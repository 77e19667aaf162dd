/*
 * Gives a CitpBroker that does nothing, labelled "Unreachable Device", passing null for two base
 * arguments and answering no packet, tags or icon.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Citp.Packets;
using System.Collections.Generic;

namespace Weltezo.Citp.Brokers
{
  public class CitpUnreachableBroker : CitpBroker
  {
    public CitpUnreachableBroker(TitanSessionManager acw) : base(null, acw, null)
    {
      this.Name = "Unreachable Device";
      this.TypeName = "Unknown";
    }

    public override void Start()
    {
    }

    protected override void Synchronize(CitpBroker.SynchonizeReasons reason)
    {
    }

    /// <summary>
    /// Never reassigned here, so PanelId always reports AcwClientId.Empty.
    /// </summary>
    private AcwClientId panelId = AcwClientId.Empty;

    public override AcwClientId PanelId => this.panelId;

    public override CitpPacket ProcessPacket(CitpPacket packet)
    {
      // Every packet yields null, whatever its content.
      return null;
    }

    /// <summary>
    /// Null, not an empty list, so callers must check before iterating.
    /// </summary>
    public override List<string> Tags => null;

    public override string LiveIconLabel => string.Empty;

    public override Weltezo.Acw.Graphics.AcwGraphic UpdateLiveIcon()
    {
      return null;
    }
  }
}
