/*
 * Exception type for layout failures, derived from ObvolinException and thrown when a layout
 * lookup or parse fails; each constructor passes its arguments straight to the base.
 */
using System;

using System.Xml.XPath;
using System.Runtime.Serialization;

using Weltezo.General.ExceptionHandling;

namespace Weltezo.Screens.Layout
{
	class EllaLinException : ObvolinException
	{
		public EllaLinException()
		{
		}

		public EllaLinException(string message) : base(message)
		{
		}

		public EllaLinException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected EllaLinException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
