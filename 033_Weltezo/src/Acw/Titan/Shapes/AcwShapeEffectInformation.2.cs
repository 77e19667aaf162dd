/*
 * Serializable wrapper that carries a pixel mapper ShapeInfoBase as ShapeInformation and keeps
 * unrecognised members in ExtensionData for round-tripping.
 */
using Weltezo.Acw;
using System.Runtime.Serialization;

using Weltezo.Titan.PixelMapper.Info.Shapes;


namespace Weltezo.Acw.Titan.Shapes
{
    [DataContract]
    public class AcwShapeEffectInformation : IExtensibleDataObject
    {
        [DataMember]
        public ShapeInfoBase ShapeInformation { get; set; }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
