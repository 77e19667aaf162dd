/*
 * Identifies a device by manufacturer id, device id and an optional sub-device id, in a form the
 * data contract serializer can round-trip along with unknown members. Equality and hashing use all
 * three parts. Ordering compares only manufacturer id and then device id. So two ids that differ
 * only in sub-device id sort as equal but are not Equals.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.RDM
{
    [DataContract]
    public class AcwUId : IComparable<AcwUId>, System.IComparable, IExtensibleDataObject
    {
         [DataMember]
        private ushort manufacturerId;
         [DataMember]
        private uint deviceId;
         [DataMember]
        private int subDeviceId;

        /// <summary>
        /// Leaves all three id parts at zero.
        /// </summary>
        protected AcwUId() { }

        /// <summary>
        /// The sub-device id stays 0 with this constructor.
        /// </summary>
        public AcwUId(ushort manufacturerId, uint deviceId)
        {
            this.manufacturerId = manufacturerId;
            this.deviceId = deviceId;
        }

        public AcwUId(ushort manufacturerId, uint deviceId, int subDeviceId) : this(manufacturerId, deviceId)
        {
            this.subDeviceId = subDeviceId;
        }

        public ushort ManufacturerId { get { return manufacturerId; } }
        public uint DeviceId { get { return deviceId; } }
        public int SubDeviceId { get { return subDeviceId; } }

        public override int GetHashCode()
        {
            // Sums the hashes of the three parts, so ids that are Equals always get the same hash.
            return ManufacturerId.GetHashCode() + DeviceId.GetHashCode() + SubDeviceId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            AcwUId uId = obj as AcwUId;
            if (uId != null)
            {
                return
                uId.ManufacturerId.Equals(ManufacturerId) &&
                uId.DeviceId.Equals(DeviceId) &&
                uId.SubDeviceId.Equals(SubDeviceId);
            }
            // Here obj is null or is not an AcwUId, so the base reference comparison gives false.
            return base.Equals(obj);
        }

        /// <summary>
        /// Compares an instance of AcwUId with another AcwUId
        /// </summary>
        /// <param name="id">AcwUId to compare to.</param>
        /// <returns>The difference between the two IDs</returns>
        public int CompareTo(AcwUId id)
        {
            if (id != null)
            {
                int manufacturerComparison = ManufacturerId.CompareTo(id.ManufacturerId);
                // The sub-device id is not compared, so (5, 9, 1) and (5, 9, 2) return 0 here even
                // though Equals says they differ.
                return manufacturerComparison != 0 ? manufacturerComparison : DeviceId.CompareTo(id.DeviceId);
            }
				else
			{
                // A null argument sorts after this instance.
                return -1;
			}
        }

        public int CompareTo(object obj)
        {
            // Objects that are not AcwUId become null through the as cast, so they also give -1.
            return CompareTo(obj as AcwUId);
        }

        /// <summary>
        /// Holds members that the serializer reads but this contract does not declare, so they
        /// survive a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
