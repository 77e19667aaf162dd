/*
 * A serialisable record of one processing node's state, covering its utilisation, owner, claim
 * flag and processing slot count, built on the device fields it inherits and copyable from another
 * node.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
  [DataContract]
  public class AcwDfeNodeInformation : AcwTitanNetDeviceInformation
  {
    public AcwDfeNodeInformation() { }

    public AcwDfeNodeInformation(AcwTitanNetDeviceInformation source) : base(source) { }

    /// <summary>
    /// The base constructor runs first with the same argument; if source is null, the early return
    /// leaves these four node properties at their defaults.
    /// </summary>
    public AcwDfeNodeInformation(AcwDfeNodeInformation source) : base(source)
    {
      if (source == null)
      {
        return;
      }

      IsClaimed = source.IsClaimed;
      Owner = source.Owner;
      ProcessingSlots = source.ProcessingSlots;
      Utilisation = source.Utilisation;
    }

    [DataMember]
    public float Utilisation { get; set; }

    [DataMember]
    public string Owner { get; set; }

    [DataMember]
    public bool IsClaimed { get; set; }

    [DataMember]
    public int ProcessingSlots { get; set; }
  }
}
