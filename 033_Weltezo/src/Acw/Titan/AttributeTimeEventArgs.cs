/*
 * Event arguments carrying a nullable attribute time; handlers must allow Time to be null, since
 * the constructor accepts null.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AttributeTimeEventArgs: EventArgs
    {
        public AttributeTimeEventArgs(AcwTimeSpan? timeValue)
        {
            Time = timeValue;
        }

        [DataMember]
        public AcwTimeSpan? Time { get; set; }
    }
}
