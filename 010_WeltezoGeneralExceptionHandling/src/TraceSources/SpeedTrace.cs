using System;
using System.Diagnostics;

namespace Weltezo.General.ExceptionHandling.TraceSources
{
	/// <summary>
	/// Times a block of work: created at its start and disposed at its end, it writes the elapsed
	/// time to the "SpeedTrace" trace source, which is off unless the program's config switches it on.
	/// </summary>
	public sealed class SpeedTrace : IDisposable
	{
		private static readonly TraceSource Source = new TraceSource("SpeedTrace");

		private readonly string operation;
		private readonly string subject;
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();

		public SpeedTrace(string operation, string subject)
		{
			this.operation = operation;
			this.subject = subject;
		}

		public void Dispose()
		{
			stopwatch.Stop();
			Source.TraceEvent(TraceEventType.Verbose, 0, "{0} ({1}): {2} ms", operation, subject, stopwatch.ElapsedMilliseconds);
		}
	}
}
