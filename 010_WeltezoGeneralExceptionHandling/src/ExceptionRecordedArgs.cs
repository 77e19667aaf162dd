/*
 * Carries one recorded exception to ExceptionRecorded subscribers. The constructor sets all four
 * values, and the private setters keep them fixed.
 */
using System;
using System.Diagnostics;

namespace Weltezo.General.ExceptionHandling
{
	public class ExceptionRecordedArgs : EventArgs
	{
		public ExceptionRecordedArgs(Exception exception, TraceEventType severityLevel, string time, string message)
		{
			Exception = exception;
			SeverityLevel = severityLevel;
			// WindowsExceptionManager passes a UTC round-trip string here.
			Time = time;
			Message = message;
		}

		public Exception Exception { get; private set; }
		public TraceEventType SeverityLevel { get; private set; }
		public string Time { get; private set; }
		public string Message { get; private set; }
	}
}
