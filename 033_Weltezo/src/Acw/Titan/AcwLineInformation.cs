using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
  [DataContract]
  public class AcwLineInformation : IExtensibleDataObject
  {
    /// <summary>
    /// Not a data member. Each side derives it from Assignment, so it has no meaning when
    /// OutputRendered is false.
    /// </summary>
    public int Number => Assignment.Universe;

    /// <summary>
    /// The Network -> Universe, Subnet and Channel that is mapped to the DMX line. Undefined when OutputRendered is false.
    /// </summary>
    [DataMember]
    public DmxAssignment Assignment { get; set; }

    /// <summary>
    /// Which device has exclusive output this this mapping. Can be empty if OutptRendered is true
    /// </summary>
    [DataMember]
    public string AssignedNodeId { get; set; }

    /// <summary>
    /// Are we generating output for these Universe, Subnet and Channel
    /// </summary>
    [DataMember]
    public bool OutputRendered { get; set; }

    [DataMember]
    public float Utilisation { get; set; }

    /// <summary>
    /// Keeps members unknown to this version so they survive a round trip.
    /// </summary>
    [NonSerialized]
    private ExtensionDataObject extensionData;
    public ExtensionDataObject ExtensionData {
      get { return extensionData; }
      set { extensionData = value; } 
    }
  }
}
