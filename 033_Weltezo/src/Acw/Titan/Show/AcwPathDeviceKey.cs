using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
    /// <summary>
    /// A path on a device: the device id ("LocalDevice" for this panel's own disks) and the path
    /// on it. Two keys are equal when both parts are.
    /// </summary>
    [DataContract]
    public class AcwPathDeviceKey : IEquatable<AcwPathDeviceKey>
    {
        /// <summary>No path.</summary>
        public static readonly AcwPathDeviceKey Empty = new AcwPathDeviceKey(string.Empty, string.Empty);

        /// <summary>Every path on every device.</summary>
        public static readonly AcwPathDeviceKey All = new AcwPathDeviceKey("All", string.Empty);

        public AcwPathDeviceKey(string path, string deviceId)
        {
            Path = path;
            DeviceId = deviceId;
        }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string DeviceId { get; set; }

        public bool Equals(AcwPathDeviceKey other)
        {
            return !ReferenceEquals(other, null) && Path == other.Path && DeviceId == other.DeviceId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AcwPathDeviceKey);
        }

        public override int GetHashCode()
        {
            return (Path ?? string.Empty).GetHashCode() ^ (DeviceId ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(AcwPathDeviceKey a, AcwPathDeviceKey b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(AcwPathDeviceKey a, AcwPathDeviceKey b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", DeviceId, Path);
        }
    }
}
