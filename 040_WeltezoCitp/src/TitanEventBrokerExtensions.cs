/*
 * Extension methods on CitpBroker that report an event to the Trace listeners and, when it can be
 * reached, to the event log of a TitanSessionManager. The three public methods differ only in the
 * severity they pass to LogEvent, which writes the trace line first and then builds the log entry.
 */
using Weltezo.Acw.Titan;
using Weltezo.Citp.Brokers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Weltezo.Citp
{
	public static class TitanEventBrokerExtensions
	{
		public static void LogEventInformation(this CitpBroker broker, TitanSessionManager acw, string summary, string message)
		{
			LogEvent(broker, acw, AcwTraceEventType.Information, summary, message);
		}

		public static void LogEventWarning(this CitpBroker broker, TitanSessionManager acw, string summary, string message)
		{
			LogEvent(broker, acw, AcwTraceEventType.Warning, summary, message);
		}

		public static void LogEventError(this CitpBroker broker, TitanSessionManager acw, string summary, string message)
		{
			LogEvent(broker, acw, AcwTraceEventType.Error, summary, message);
		}

		/// <summary>
		/// The trace line is always written. The event log entry is dropped when acw is null or its
		/// EventLog returns null, which TitanSessionManager does while its event log client is not
		/// connected.
		/// </summary>
		static void LogEvent(CitpBroker broker, TitanSessionManager acw, AcwTraceEventType type, string summary, string message)
		{
			Trace.WriteLine(string.Format("{0}: {1}", summary, message));

			var details = new List<KeyValuePair<string, string>>();

			// A null broker still logs, just with an empty details array.
			if (broker != null)
			{
				details.Add(new KeyValuePair<string, string>("Device Name", broker.Name));
				details.Add(new KeyValuePair<string, string>("Device Type", broker.TypeName));
				details.Add(new KeyValuePair<string, string>("Device ID", broker.DeviceId.ToString()));
				details.Add(new KeyValuePair<string, string>("IP Address", broker.Endpoint.ToString()));
			}

			if (acw != null)
			{
				if (acw.EventLog != null)
					acw.EventLog.AddLogEntry(
						new AcwEventLogEntry(
							AcwEventLogCategory.CITP,
							summary,
							message,
							type,
							details.ToArray()));
			}
		}
	}
}
