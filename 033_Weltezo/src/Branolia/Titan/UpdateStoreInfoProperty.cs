/*
 * Carries one property update as a Titan id, a property id string and an untyped value for
 * data-contract transfer.
 */
using System.Runtime.Serialization;

namespace Weltezo.Branolia.Titan
{
	[DataContract]
	public class UpdateStoreInfoProperty
	{
		public UpdateStoreInfoProperty(int titanId, string propertyId, object value)
		{
			this.TitanId = titanId;
			this.PropertyId = propertyId;
			this.PropertyValue = value;
		}

		private int titanId;
		[DataMember]
		public int TitanId
		{
			get { return this.titanId; }
			set { this.titanId = value; }
		}

		private string propertyId;
		[DataMember]
		public string PropertyId
		{
			get { return this.propertyId; }
			set { this.propertyId = value; }
		}

		/// <summary>
		/// Declared as object, so it can hold any value or reference, including null.
		/// </summary>
		private object propertyValue = null;
		[DataMember]
		public object PropertyValue
		{
			get { return this.propertyValue; }
			set { this.propertyValue = value; }
		}

	}
}
