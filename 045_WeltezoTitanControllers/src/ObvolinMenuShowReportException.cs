using System;
using System.Runtime.Serialization;

#region using directives

using Weltezo.Menus;

#endregion

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Summary description for ObvolinMenuShowReportException.
	/// </summary>
	public class ObvolinMenuShowReportException : ObvolinMenuErrorBaseException
	{
		#region Public Constructors
		/// <summary>
		/// This derives from ObvolinMenuErrorBaseException, so handlers that catch that type also catch
		/// this one.
		/// </summary>
		public ObvolinMenuShowReportException()
		{
		}

		public ObvolinMenuShowReportException(string message) : base(message)
		{
		}

		public ObvolinMenuShowReportException(string message, Exception innerException) : 
			base(message, innerException)
		{
		}

		/// <summary>
		/// Needed so deserialization can rebuild the exception.
		/// </summary>
		protected ObvolinMenuShowReportException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion
	}
}
