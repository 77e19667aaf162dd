using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// An exception thrown when a swatch was not found.
	/// </summary>
	[DataContract]
	public class TitanSwatchNotFoundException : TitanNotFoundException
	{
		/// <summary>
		/// Not a data member itself; the value travels under the property name SwatchId, so
		/// renaming the property changes the contract.
		/// </summary>
		private Int32 swatchId;

		/// <summary>
		/// SwatchId stays 0 here.
		/// </summary>
		public TitanSwatchNotFoundException()
		{ }

		/// <summary>
		/// Constructor of <see cref="TitanSwatchNotFoundException"/>
		/// </summary>
		/// <param name="message">The message we want to use.</param>
		/// <param name="swatchId">The swatch identifier we have logged for.</param>
		public TitanSwatchNotFoundException(string message, int swatchId)
			: base(message)
		{
			SwatchId = swatchId;
		}

		/// <summary>
		/// Gets or sets the swatch identifier we have requested.
		/// </summary>
		[DataMember]
		public Int32 SwatchId
		{
			get
			{
				return swatchId;
			}
			set
			{
				swatchId = value;
			}
		}
	}
}
