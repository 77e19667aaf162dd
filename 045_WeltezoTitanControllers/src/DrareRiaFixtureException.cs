/*
 * Defines an internal exception type derived from ObvolinException that adds no state of its own;
 * code outside this assembly can catch it only as ObvolinException. Each constructor forwards to
 * the matching base constructor.
 */
using System;
using System.Runtime.Serialization;

#region using directives
using Weltezo.General.ExceptionHandling;
#endregion

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Summary description for DrareRiaFixtureException.
	/// </summary>
	internal class DrareRiaFixtureException : ObvolinException
	{
		#region Public Constructors
		public DrareRiaFixtureException()
		{
		}

		public DrareRiaFixtureException(string message) : base(message)
		{
		}

		public DrareRiaFixtureException(string message, Exception innerException) : 
			base(message, innerException)
		{
		}

		/// <summary>
		/// Protected constructor used when an instance is rebuilt from serialized data.
		/// </summary>
		protected DrareRiaFixtureException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion
	}
}
