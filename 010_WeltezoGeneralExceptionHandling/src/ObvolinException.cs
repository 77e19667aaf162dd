/*
 * Gives the suite's exceptions the standard Exception constructors, so subclasses can pass a
 * message and an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.General.ExceptionHandling
{
	/// <summary>
	/// Base of the suite's own exceptions.
	/// </summary>
	[Serializable]
	public class ObvolinException : Exception
	{
		public ObvolinException()
		{
		}

		public ObvolinException(string message) : base(message)
		{
		}

		public ObvolinException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Serialization builds instances through this constructor.
		/// </summary>
		protected ObvolinException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
