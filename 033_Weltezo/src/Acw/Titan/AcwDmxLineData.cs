/*
 * Carries the byte data of one DMX line as event data keyed by its line number.
 */
using System.Runtime.Serialization;

using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan
{
  [DataContract]
  public class AcwDmxLineData : AcwEventData
  {
    public AcwDmxLineData(int line, byte[] data)
    {
      this.Line = line;
      this.Data = data;
      // Key is set after Line because BuildKey reads Line.
      this.Key = this.BuildKey();
    }

    [DataMember]
    public byte[] Data { get; set; }

    [DataMember]
    public int Line { get; protected set; }

    public override object BuildKey()
    {
      return this.Line;
    }
  }
}
