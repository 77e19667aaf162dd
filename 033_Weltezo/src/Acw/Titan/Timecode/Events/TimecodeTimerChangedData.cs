using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Timecode.Events
{
    /// <summary>
    /// A change to a timecode timer; changes of one timer share a key, so a later one replaces an
    /// earlier one still queued.
    /// </summary>
    [DataContract]
    public class TimecodeTimerChangedData : AcwEventData
    {
        public TimecodeTimerChangedData() { }

        public override object BuildKey()
        {
            return TimerId;
        }

        [DataMember]
        public int TimerId { get; set; }

        [DataMember]
        public AcwTimecodeChangeType ChangeType { get; set; }
    }
}
