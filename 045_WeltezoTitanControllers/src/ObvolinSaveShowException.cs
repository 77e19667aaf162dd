/*
 * Declares a public ObvolinException subtype that holds no extra data; every constructor simply
 * forwards to the same-shaped base constructor, so catching ObvolinException covers it too.
 */
using System;
using System.Runtime.Serialization;

#region using directives
using Weltezo.General.ExceptionHandling;
#endregion

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Summary description for ObvolinSaveShowException.
	/// </summary>
	public class ObvolinSaveShowException : ObvolinException
	{
		#region Public Constructors
		public ObvolinSaveShowException()
		{
		}

		public ObvolinSaveShowException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the underlying failure attached as the inner exception.
		/// </summary>
		public ObvolinSaveShowException(string message, Exception innerException) : 
			base(message, innerException)
		{
		}

		protected ObvolinSaveShowException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion
	}
}
