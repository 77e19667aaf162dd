/*
 * Describes a surface, and defines the event raised when a surface changes, which builds its key
 * from the surface id and the change type.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Ai
{
	using Acw.Events;

	[DataContract]
	public class TitanSurfaceDescription
	{
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public TitanSurfaceType SurfaceType { get; set; }

		[DataMember]
		public List<int> Layers { get; set; }

		[DataMember]
		public Size CanvasResolution { get; set; }

		[DataMember]
		public bool LayerRenderOrder { get; set; }
	}

	[DataContract]
	public class TitanSurfaceEventData : AcwEventData
	{
		[DataMember]
		public int SurfaceId { get; set; }

		[DataMember]
		public AcwSurfaceChangeType ChangeType { get; set; }

		public TitanSurfaceEventData(AcwSurfaceChangeType type, int surfaceId)
		{
			this.SurfaceId = surfaceId;
			this.ChangeType = type;
			// Key is built after both properties are set so BuildKey reads them.
			this.Key = this.BuildKey();
		}

		/// <summary>
		/// Packs the id into the high 32 bits and the change type into the low bits, e.g. id 5 with
		/// PropertyChanged (2) gives 5 &lt;&lt; 32 | 2 = 21474836482. A negative id is
		/// sign-extended by the ulong cast.
		/// </summary>
		public override object BuildKey()
		{
			ulong first = (ulong)this.SurfaceId;
			ulong second = (ulong)this.ChangeType;

			return (first << 32) | second;
		}
	}
}
