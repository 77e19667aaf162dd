/*
 * Passes DMX event data only for subscribed line numbers. Subscribe, UnSubscribe and Clear edit a
 * set, so repeated subscribes leave a single entry, and AllowData checks each event's Key against
 * that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan
{
  [DataContract]
  public class DmxEventFilter : IAcwEventFilter, IExtensibleDataObject
  {
    public DmxEventFilter()
    {
      this.SubscribedLines = new HashSet<int>();
    }

    [DataMember]
    public HashSet<int> SubscribedLines { get; set; }

    public void Subscribe(int line)
    {
      this.SubscribedLines.Add(line);
    }

    public void UnSubscribe(int line)
    {
        this.SubscribedLines.Remove(line);
    }

    public void Clear()
    {
      this.SubscribedLines.Clear();
    }

    public bool AllowData(AcwEventData eventData)
    {
      // Key must be a boxed int, such as the line number in AcwDmxLineData; any other key type
      // makes the cast throw.
      return SubscribedLines.Contains((int)eventData.Key);
    }

    [NonSerialized]
    private ExtensionDataObject extensionData;
    public ExtensionDataObject ExtensionData
    {
        get { return extensionData; }
        set { extensionData = value; }
    }
  }
}
