using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// An exception thrown when the state of the Titan object is not valid.
	/// </summary>
	[DataContract]
	public class TitanWrongStateException : TitanException
	{
		/// <summary>
		/// Adds no data members of its own, so its wire form is whatever the base class defines.
		/// </summary>
		public TitanWrongStateException()
		{ }

		/// <summary>
		/// Constructor of <see cref="TitanWrongStateException"/>
		/// </summary>		
		/// <param name="message">The message we want to use.</param>		
		public TitanWrongStateException(string message)
			: base(message)
		{

		}
	}
}
