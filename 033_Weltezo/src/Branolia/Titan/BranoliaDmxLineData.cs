using System.Runtime.Serialization;

using Weltezo.Branolia.Events;

namespace Weltezo.Branolia.Titan
{
  [DataContract]
  public class BranoliaDmxLineData : BranoliaEventData
  {
    /// <summary>
    /// Key is computed once here from Line. A subclass that changes Line later must set Key again.
    /// </summary>
    public BranoliaDmxLineData(int line, byte[] data)
    {
      this.Line = line;
      this.Data = data;
      this.Key = this.BuildKey();
    }

    [DataMember]
    public byte[] Data { get; set; }

    [DataMember]
    public int Line { get; protected set; }

    /// <summary>
    /// The key is the line number boxed as an int, which DmxEventFilter unboxes.
    /// </summary>
    public override object BuildKey()
    {
      return this.Line;
    }
  }
}
