/*
 * Titan exception for a missing device, carrying the device id string as a serialized data member.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TitanDeviceNotFoundException : TitanException
    {
        /// <summary>
        /// Starts empty rather than null, so the parameterless constructor leaves DeviceId as an
        /// empty string.
        /// </summary>
        string deviceId = "";

        public TitanDeviceNotFoundException()
        {
        }

        public TitanDeviceNotFoundException(string message, string deviceId)
            : base(message)
        {
            DeviceId = deviceId;
        }

        /// <summary>
        /// The device ID that could not be found
        /// </summary>
        [DataMember]
        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }
    }
}
