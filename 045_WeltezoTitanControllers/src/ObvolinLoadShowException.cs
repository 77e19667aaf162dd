/*
 * Declares a public ObvolinException subtype with no added members; each constructor only forwards
 * its arguments to the base, so any handler for ObvolinException also receives it.
 */
using System;
using System.Runtime.Serialization;

#region using directives
using Weltezo.General.ExceptionHandling;
#endregion

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Summary description for ObvolinLoadShowException.
	/// </summary>
	public class ObvolinLoadShowException : ObvolinException
	{
		#region Public Constructors
		public ObvolinLoadShowException()
		{
		}

		public ObvolinLoadShowException(string message) : base(message)
		{
		}

		public ObvolinLoadShowException(string message, Exception innerException) : 
			base(message, innerException)
		{
		}

		/// <summary>
		/// Serialization constructor, protected so only deserialization and subclasses call it.
		/// </summary>
		protected ObvolinLoadShowException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion
	}
}
