using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
  /// <summary>
  /// Class returned by Ping method 
  /// </summary>
  [DataContract]
  public class AcwDfeNodePingReply
  {
    /// <summary>
    /// Node status.  True if node is connected and communication is possible - False otherwise.
    /// </summary>
    [DataMember]
    public bool Status { get; set; }

    /// <summary>
    /// The time interval since SetClockOffset was last called on the node.
    /// </summary>
    [DataMember]
    public TimeSpan TimeSinceLastSetClockOffset { get; set; }

    /// <summary>
    /// A new reply reports Status false and a zero interval until the node fills them in.
    /// </summary>
    public AcwDfeNodePingReply()
    {

    }
  }
}
