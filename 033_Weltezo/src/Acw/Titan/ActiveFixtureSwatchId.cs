using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Names a swatch (an image) on a device.
    /// </summary>
    [DataContract]
    public class ActiveFixtureSwatchId : IExtensibleDataObject
    {
        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public string SwatchId { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
