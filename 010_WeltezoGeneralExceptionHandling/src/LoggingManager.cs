/*
 * Writes log messages through the Enterprise Library Logger and also keeps each entry from
 * WriteLogEntry in a list on one shared instance, so callers can read the latest entry or the
 * whole history and clear it. Initialise writes its start entry only to the Logger, not to the
 * list.
 */
using System;
using System.Collections.Generic;

using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Diagnostics;


namespace Weltezo.General.ExceptionHandling
{
    public sealed class LoggingManager
    {
        private LoggingManager() { }
        private List<LogEntry> log = new List<LogEntry>();
        /// <summary>
        /// Created eagerly; the private constructor keeps this the only instance, so every caller
        /// shares one list.
        /// </summary>
        private static readonly LoggingManager loggingManager = new LoggingManager();

        public static LoggingManager Manager { get { return loggingManager; } }
        
        public static LogEntry WriteLogEntry(string message, string catagory, LogPriority priority)
        {
            LogEntry logEntry = new LogEntry();

            // The single category also becomes the title, and severity is always Information here.
            CreateLogEntry(message, new string[] { catagory }, priority, TraceEventType.Information, logEntry);

            Logger.Write(logEntry);
            Manager.log.Add(logEntry);

            return logEntry;
        }

        private static void CreateLogEntry(String message, string[] catagories, LogPriority priority, TraceEventType severityLevel, LogEntry logEntry)
        {
            logEntry.Message = message;
            logEntry.Categories = catagories;
            // Needs at least one category; an empty array throws IndexOutOfRangeException.
            logEntry.Title = catagories[0];
            // The enum value is the numeric priority, so High gives 20.
            logEntry.Priority = (int)priority;
            logEntry.Severity = severityLevel;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the list is empty, such as after ClearLog.
        /// </summary>
        public LogEntry LatestLogEntry { get { return log[log.Count - 1]; } }
        /// <summary>
        /// Returns the live list, so changes a caller makes alter the stored history.
        /// </summary>
        public List<LogEntry> Log { get { return log; } }
        
        public void ClearLog()
        {
            Log.Clear();
        }

        public static void Initialise()
        {
            Logger.Write(new LogEntry("Logging Started", "Application", (int)LogPriority.Critical, 0, TraceEventType.Start, "Logging Started", null));
        }
    }

    public enum LogPriority : int
    {
        None = -1,
        Critical = 25,
        High = 20,
        Medium = 15,
        Low = 10,
        Trace = 5,
        Debug = 4,
    }

}
