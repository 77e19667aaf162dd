using System;
using System.Diagnostics;

namespace Weltezo.General.ExceptionHandling
{
	/// <summary>
	/// Records the exceptions of one program and tells the subscribers of ExceptionRecorded.
	/// </summary>
	public abstract class AbstractExceptionManager
	{
		public event EventHandler<ExceptionRecordedArgs> ExceptionRecorded;

		public bool TelemetryOptOut { get; set; }

		public abstract void Initialise();

		public abstract void RecordException(Exception e, TraceEventType severityLevel);

		protected void OnExceptionRecorded(Exception e, TraceEventType severityLevel, string time, string message)
		{
			var handler = ExceptionRecorded;
			if (handler != null)
			{
				handler(this, new ExceptionRecordedArgs(e, severityLevel, time, message));
			}
		}
	}
}
