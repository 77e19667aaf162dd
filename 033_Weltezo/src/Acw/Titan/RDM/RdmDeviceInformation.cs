/*
 * Serializable description of an RDM device: identity, model and mode names, DMX address,
 * footprint and personality data, and sensor count. It also holds a list of sub-devices of the
 * same type, which gives a tree. ExtensionData keeps unknown members across a round trip.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.RDM
{
	/// <summary>
	/// <para>The RDM concept - http://rdm.openlighting.org</para>
	/// </summary>
	[DataContract]
	public class RdmDeviceInformation : IExtensibleDataObject
	{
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
		[DataMember]
		public short DeviceModelId { get; set; }
		[DataMember]
		public int ProductCategory { get; set; }
		[DataMember]
		public int SoftwareVersionId { get; set; }
		[DataMember]
		public short DmxFootprint { get; set; }
		[DataMember]
		public byte DmxPersonality { get; set; }
		[DataMember]
		public byte DmxPersonalityCount { get; set; }
		[DataMember]
		public short DmxStartAddress { get; set; }
		/// <summary>
		/// Set independently of SubDevices; nothing here keeps this count and the list length in
		/// step.
		/// </summary>
		[DataMember]
		public short SubDeviceCount { get; set; }
		/// <summary>
		/// Starts empty for instances built with new; the serializer skips initializers, so a
		/// payload without this member leaves it null.
		/// </summary>
		List<RdmDeviceInformation> subDevices = new List<RdmDeviceInformation>();
		[DataMember]
		public List<RdmDeviceInformation> SubDevices { get { return subDevices; } set { subDevices = value; } }
		[DataMember]
		public byte SensorCount { get; set; }
		[DataMember]
		public bool HasPersonality { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}
}
