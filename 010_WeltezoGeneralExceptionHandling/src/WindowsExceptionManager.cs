/*
 * Writes each recorded exception as an Enterprise Library log entry under a source name and then
 * raises ExceptionRecorded. ExceptionManager constructs it and calls Initialise before it records
 * anything.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Threading;

using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Weltezo.General.ExceptionHandling
{
	/// <summary>
	/// The desktop exception manager: writes each exception to the log and records the unhandled
	/// exceptions of each registered dispatcher.
	/// </summary>
	public class WindowsExceptionManager : AbstractExceptionManager
	{
		private readonly string source;

		public WindowsExceptionManager(string source)
		{
			// A null or empty name, as Initialise() passes, falls back to the app domain's
			// friendly name.
			this.source = string.IsNullOrEmpty(source) ? AppDomain.CurrentDomain.FriendlyName : source;
		}

		public override void Initialise()
		{
			LoggingManager.Initialise();
		}

		public void Register(Dispatcher dispatcher)
		{
			// Handled is left false, so the dispatcher still treats the exception as unhandled.
			dispatcher.UnhandledException += (sender, e) => RecordException(e.Exception, TraceEventType.Error);
		}

		public override void RecordException(Exception e, TraceEventType severityLevel)
		{
			// The app-domain handler passes null for thrown objects that are not Exceptions, and
			// those are dropped.
			if (e == null)
			{
				return;
			}
			string time = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
			// The full ToString text, including the stack trace, is the message and e.Message is
			// the title.
			Logger.Write(new LogEntry(e.ToString(), source, (int)LogPriority.High, 0, severityLevel, e.Message, null));
			OnExceptionRecorded(e, severityLevel, time, e.Message);
		}
	}
}
