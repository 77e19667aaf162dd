using System;

using System.Runtime.Serialization;

using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan
{
  /// <summary>
  /// Holds a performance entry for a single frame.
  /// </summary>
  [DataContract]
  public class AcwDfePerformanceEntry
  {
    [DataMember]
    public System.TimeSpan TimeStamp { get; set; }

    [DataMember]
    public System.TimeSpan CycleTime { get; set; }

    [DataMember]
    public System.TimeSpan UpdateFadeTime { get; set; }

    /// <summary>
    /// All three timings start at TimeSpan.Zero and are filled through the setters.
    /// </summary>
    public AcwDfePerformanceEntry()
    {

    }
  }
}
