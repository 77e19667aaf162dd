using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Weltezo.Acw.Titan.RDM
{
    [DataContract]
    public class RdmDeviceInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Starts empty, so sub-devices can be added without a null check unless a setter or
        /// deserialization puts null in it.
        /// </summary>
        List<RdmDeviceInformation> subDevices = new List<RdmDeviceInformation>();

        [DataMember]
        public AcwUId Id { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string ModeName { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public DmxAssignment DmxAddress { get; set; }

        /// <summary>
        /// 16-bit fields such as this are signed shorts, so values above 32767 read as negative.
        /// </summary>
        [DataMember]
        public short DeviceModelId { get; set; }

        [DataMember]
        public int ProductCategory { get; set; }

        [DataMember]
        public int SoftwareVersionId { get; set; }

        /// <summary>
        /// Gets or sets the dmx footprint.
        /// </summary>
        /// <value>The dmx footprint.</value>
        [DataMember]
        public short DmxFootprint { get; set; }

        /// <summary>
        /// Gets or sets the dmx personality.
        /// </summary>
        /// <value>The dmx personality.</value>
        [DataMember]
        public byte DmxPersonality { get; set; }

        /// <summary>
        /// Gets or sets the dmx personality count.
        /// </summary>
        /// <value>The dmx personality count.</value>
        [DataMember]
        public byte DmxPersonalityCount { get; set; }

        /// <summary>
        /// Gets or sets the start dmx address.
        /// </summary>
        /// <value>The start dmx address.</value>
        [DataMember]
        public short DmxStartAddress { get; set; }

        /// <summary>
        /// Gets or sets the sub device count.
        /// </summary>
        /// <value>The sub device count.</value>
        [DataMember]
        public short SubDeviceCount { get; set; }

        [DataMember]
        public List<RdmDeviceInformation> SubDevices
        {
            get
            {
                return subDevices;
            }
            set
            {
                subDevices = value;
            }
        }

        [DataMember]
        public byte SensorCount { get; set; }

        /// <summary>
        /// A flag stored apart from DmxPersonalityCount; nothing here makes the two agree.
        /// </summary>
        [DataMember]
        public bool HasPersonality { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
