/*
 * Event data keyed by a pixel-map id; the lifecycle subclass adds the kind of lifecycle change.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.PixelMapper
{
	[DataContract]
	public class PixelMapEventData : AcwEventData
	{
		int id;

		public override object BuildKey()
		{
			return this.Id;
		}

		[DataMember]
		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
				// Rebuilding the key in the setter keeps Key in step with Id, including when the
				// serializer assigns Id.
				this.Key = this.BuildKey();
			}
		}
	}

	[DataContract]
	public class PixelMapLifecycleEventData : PixelMapEventData
	{
		[DataMember]
		public PixelMapperLifecycleEvents Type { get; set; }
	}
}
