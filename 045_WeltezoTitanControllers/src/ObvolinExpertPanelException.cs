/*
 * Defines a public exception derived from ObvolinException that adds no state, so a handler for
 * ObvolinException also catches it; every constructor passes its arguments straight to the
 * matching base constructor.
 */
using System;
using System.Runtime.Serialization;

#region using directives
using Weltezo.General.ExceptionHandling;
#endregion

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Summary description for ObvolinExpertPanelException.
	/// </summary>
	public class ObvolinExpertPanelException : ObvolinException
	{
		#region Public Constructors
		public ObvolinExpertPanelException()
		{
		}

		public ObvolinExpertPanelException(string message) : base(message)
		{
		}

		/// <summary>
		/// Passes the causing exception on so it stays attached as the inner exception.
		/// </summary>
		public ObvolinExpertPanelException(string message, Exception innerException) : 
			base(message, innerException)
		{
		}

		protected ObvolinExpertPanelException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion
	}
}
