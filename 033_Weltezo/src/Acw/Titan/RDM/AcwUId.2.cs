using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.RDM
{
    /// <summary>
    /// Base class for the Unique Identifier of a parent device, its associated display and subdevice IDs if it is composite.
    /// </summary>
    [DataContract]
    public class AcwUId : IComparable<AcwUId>, IComparable, IExtensibleDataObject
    {
        /// <summary>The Two-byte manufacturer ID which should be retrieved by AcwRdmConsole.Instance.GetManufacturerId</summary>
        [DataMember]
        private ushort manufacturerId;

        /// <summary>The four byte unique ID</summary>
        [DataMember]
        private uint deviceId;

        /// <summary>The sub device ID, -1 indicates the parent device</summary>
        [DataMember]
        private int subDeviceId;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcwUId"/> class.
        /// </summary>
        protected AcwUId()    // For serialization 
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcwUId"/> class.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer id.</param>
        /// <param name="deviceId">The device id.</param>
        public AcwUId(ushort manufacturerId, uint deviceId)
        {
            this.manufacturerId = manufacturerId;
            this.deviceId = deviceId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcwUId"/> class.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer id.</param>
        /// <param name="deviceId">The device id.</param>
        /// <param name="subDeviceId">The sub device id.</param>
        public AcwUId(ushort manufacturerId, uint deviceId, int subDeviceId)
            : this(manufacturerId, deviceId)
        {
            this.subDeviceId = subDeviceId;
        }

        /// <summary>
        /// Gets the two-byte manufacturer ID which should be retrieved by AcwRdmConsole.Instance.GetManufacturerId
        /// </summary>
        /// <value>The manufacturer id.</value>
        public ushort ManufacturerId
        {
            get { return manufacturerId; }
        }

        /// <summary>
        /// Gets the four byte Unique ID created by AcwRdmConsole.Instance.GetUId
        /// </summary>
        /// <value>The device id.</value>
        public uint DeviceId
        {
            get { return deviceId; }
        }

        /// <summary>
        /// Gets the sub device ID, -1 indicates the parent device
        /// </summary>
        /// <value>The sub device id.</value>
        public int SubDeviceId
        {
            get { return subDeviceId; }
        }

        #region Equality Methods
        /// <summary>
        /// Returns a hash code for the current instance.
        /// </summary>
        /// <returns>A hash code for the current instance.</returns>
        public override int GetHashCode()
        {
            // The three parts are summed, so swapped values give the same hash; this only affects
            // how well lookups spread out, not whether they are correct.
            return this.ManufacturerId.GetHashCode() + this.DeviceId.GetHashCode() + SubDeviceId.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            AcwUId id2 = obj as AcwUId;

            // Equality checks manufacturer, device and sub-device ids, so a parent device and its
            // sub-devices are not equal to each other.
            if (!object.ReferenceEquals(id2, null))
            {
                // Compare the device ID for each device
                return id2.ManufacturerId.Equals(this.ManufacturerId)
                    && id2.DeviceId.Equals(this.DeviceId)
                    && id2.SubDeviceId.Equals(this.SubDeviceId);
            }
            else
                return base.Equals(obj);
        }
        #endregion

        #region IComparable<AcwUId> Members
        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance is less than obj. Zero This instance is equal to obj. Greater than zero This instance is greater than obj.
        /// </returns>
        public int CompareTo(AcwUId id)
        {
            // Ordering uses only manufacturer and device ids, so a parent and its sub-devices
            // compare as 0 here even though Equals says they are not equal.
            if (id != null)
            {
                int result = this.ManufacturerId.CompareTo(id.ManufacturerId);
                if (result != 0)
                    return result;
                return this.DeviceId.CompareTo(id.DeviceId);
            }
            // A null or non-AcwUId argument always sorts after this instance.
            return -1;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance is less than obj. Zero This instance is equal to obj. Greater than zero This instance is greater than obj.
        /// </returns>
        public int CompareTo(object obj)
        {
            // Anything that is not an AcwUId becomes null and goes down the -1 path.
            return CompareTo(obj as AcwUId);
        }
        #endregion

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
