/*
 * Describes a surface for data-contract transfer: its type, index and Titan id, name, canvas size,
 * render order, its layers and the outputs it feeds. Unknown members in incoming data are kept in
 * ExtensionData.
 */
using Weltezo.Acw.Events;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai
{
	[DataContract]
	[ComVisible(true)]
	[Guid("352F5728-05AA-4AB2-A693-38DFC614FECE")]
	public class AiSurfaceInformation : IExtensibleDataObject
	{
		#region Generated Properties description="AiSurfaceInformation"

		[DataMember]
		public TitanSurfaceType SurfaceType { get; set; }

		/// <summary>
		/// Index and Titan id are separate values; ISurfaceCacheManager translates Titan ids into
		/// indexes.
		/// </summary>
		[DataMember]
		public int SurfaceIndex { get; set; }

		[DataMember]
		public int TitanId { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public int CanvasResolutionX { get; set; }

		[DataMember]
		public int CanvasResolutionY { get; set; }

		[DataMember]
		public bool RenderTopToBottom { get; set; }

		/// <summary>
		/// No constructor creates these lists, so they are null after deserialization when absent
		/// from the data.
		/// </summary>
		[DataMember]
		public List<AiLayerInformation> Layers { get; set; }

		[DataMember]
		public List<int> ConnectedOutputs { get; set; }

		#endregion

		private ExtensionDataObject extensionDataField;

		public ExtensionDataObject ExtensionData
		{
			get
			{
				return extensionDataField;
			}

			set
			{
				extensionDataField = value;
			}
		}
	}
}
