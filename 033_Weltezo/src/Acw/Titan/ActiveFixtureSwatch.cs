/*
 * Carries one swatch image across a data contract: the device and swatch it belongs to, its
 * graphic format, raw bytes and width and height.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A swatch image from a device and its format.
    /// </summary>
    [DataContract]
    public class ActiveFixtureSwatch : IExtensibleDataObject
    {
        [DataMember]
        public ActiveFixtureSwatchId Id { get; set; }

        [DataMember]
        public Weltezo.Acw.Graphics.GraphicFormats Type { get; set; }

        [DataMember]
        public byte[] Data { get; set; }

        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        /// <summary>
        /// Not a data member; the serializer puts members it doesn't know here so they survive a
        /// round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
