// Stand-in for Enterprise Library Logging (Microsoft.Practices.EnterpriseLibrary.Logging), which is not served here.
// Written from the callers in 010 LoggingManager: a log entry, and a Logger that writes entries to System.Diagnostics.Trace.
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public LogEntry() { }

        public LogEntry(object message, string category, int priority, int eventId, TraceEventType severity, string title, IDictionary<string, object> properties)
        {
            Message = message == null ? null : message.ToString();
            Categories = new[] { category };
            Priority = priority;
            Severity = severity;
            Title = title;
        }

        public string Message { get; set; }
        public ICollection<string> Categories { get; set; }
        public string Title { get; set; }
        public int Priority { get; set; }
        public TraceEventType Severity { get; set; }

        public override string ToString()
        {
            return string.Format("{0} [{1}] {2}: {3}", Severity, string.Join(",", Categories ?? new string[0]), Title, Message);
        }
    }

    public static class Logger
    {
        public static void Write(LogEntry entry)
        {
            Trace.WriteLine(entry.ToString());
        }
    }
}
