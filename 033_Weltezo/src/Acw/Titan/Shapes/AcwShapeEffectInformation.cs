/*
 * Serializable wrapper that carries one shape-info object in a data contract and keeps unknown
 * members through ExtensionData.
 */
using System.Runtime.Serialization;
using Weltezo.Titan.PixelMapper.Info.Shapes;
// ReSharper disable UnusedMember.Global

namespace Weltezo.Acw.Titan.Shapes
{
	[DataContract]
	public class AcwShapeEffectInformation : IExtensibleDataObject
	{
		[DataMember]
		public ShapeInfoBase ShapeInformation { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}
}
