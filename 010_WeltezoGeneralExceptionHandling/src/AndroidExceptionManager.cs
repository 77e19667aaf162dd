/*
 * Writes each exception's message and stack trace to the console, then passes it, its severity and
 * a UTC timestamp to OnExceptionRecorded.
 */
using System;
using System.Diagnostics;



namespace Weltezo.General.ExceptionHandling
{
	public class AndroidExceptionManager
		 : AbstractExceptionManager  
	{
		public override void Initialise ()
		{
		}

		public override void RecordException (Exception e, TraceEventType severityLevel)
		{
            System.Console.WriteLine(e.Message + "\n" + e.StackTrace);
            // The timestamp text follows the current culture's date format, because ToString is
            // called without a format.
            OnExceptionRecorded(e, severityLevel, DateTime.UtcNow.ToString(),e.Message);
		}
		public AndroidExceptionManager ()
		{
		}
	}
}
