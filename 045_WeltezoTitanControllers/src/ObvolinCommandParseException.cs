/*
 * Command-parse exception that can report a caller-supplied stack trace in place of the runtime
 * one. SetStackTrace stores the text, and the StackTrace override returns it whenever it is
 * non-empty.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers
{
	internal class ObvolinCommandParseException : ObvolinComandException
	{
		string trace;

		public ObvolinCommandParseException()
		{ }

		public ObvolinCommandParseException(string message)
			: base(message)
		{ }

		public ObvolinCommandParseException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		protected ObvolinCommandParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public override string StackTrace {
			get {
				// A null or empty stored trace falls back to the runtime trace, so
				// SetStackTrace("") restores the default.
				if (string.IsNullOrEmpty (trace))
					return base.StackTrace;

				return trace;
			}
		}

		/// <summary>
		/// Set a trace to be use when StackTrace.Get method is called exceptionally
		/// </summary>
		/// <param name="trace"></param>
		public void SetStackTrace(string trace)
		{
			this.trace = trace;
		}
	}
}
