using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// An entry of the console's event log. Each entry gets its own id and time stamp when it is made; the
    /// sensitive details are name/value pairs kept apart from the detail text.
    /// </summary>
    [DataContract]
    public class AcwEventLogEntry
    {
        public AcwEventLogEntry(AcwEventLogCategory category, string summary, string detail, AcwTraceEventType severity, KeyValuePair<string, string>[] sensitiveDetails)
        {
            Id = Guid.NewGuid();
            TimeStamp = DateTime.Now;
            Category = category;
            Summary = summary;
            Detail = detail;
            Severity = severity;
            SensitiveDetails = sensitiveDetails;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public AcwEventLogCategory Category { get; set; }

        /// <summary>The category's name, as the log viewer lists it.</summary>
        public string CategoryString => Category.ToString();

        /// <summary>When the entry was made.</summary>
        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public string Summary { get; set; }

        [DataMember]
        public string Detail { get; set; }

        [DataMember]
        public AcwTraceEventType Severity { get; set; }

        [DataMember]
        public KeyValuePair<string, string>[] SensitiveDetails { get; set; }
    }
}
