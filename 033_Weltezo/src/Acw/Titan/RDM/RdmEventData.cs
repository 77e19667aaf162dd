/*
 * Event data for an RDM device, keyed by its AcwUId.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.RDM
{
	[DataContract]
	public class RdmEventData : AcwEventData
	{

		AcwUId id;
		public override object BuildKey()
		{
			return this.Id;
		}

		[DataMember]
		public AcwUId Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
				// Each assignment to Id, including one made by the serializer, refreshes Key.
				this.Key = this.BuildKey();
			}
		}
	}
}
