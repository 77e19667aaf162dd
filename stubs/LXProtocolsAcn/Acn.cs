// Replacement for the LXProtocols ACN library (not served here): the RDM id and the SLP device manager that 023's
// TitanMediaCore uses, called members only.
using System;

namespace LXProtocols.Acn.Rdm
{
    /// <summary>
    /// An RDM unique id: the 16 bit ESTA manufacturer id and a 32 bit device id, written "MMMM:DDDDDDDD" in hex.
    /// Built from a device type and a serial number, the type is the device id's top byte and the serial its
    /// lower 24 bits.
    /// </summary>
    public class UId
    {
        static readonly Random random = new Random();

        public UId(ushort manufacturerId, uint deviceId)
        {
            ManufacturerId = manufacturerId;
            DeviceId = deviceId;
        }

        public UId(ushort manufacturerId, byte deviceType, uint serialNumber)
            : this(manufacturerId, ((uint)deviceType << 24) | (serialNumber & 0xFFFFFF))
        {
        }

        public ushort ManufacturerId { get; private set; }

        public uint DeviceId { get; private set; }

        /// <summary>
        /// A new id for the manufacturer and device type with a random serial number.
        /// </summary>
        public static UId NewUId(ushort manufacturerId, byte deviceType)
        {
            lock (random)
                return new UId(manufacturerId, deviceType, (uint)random.Next(1, 0x1000000));
        }

        public override string ToString()
        {
            return string.Format("{0:X4}:{1:X8}", ManufacturerId, DeviceId);
        }
    }
}

namespace LXProtocols.Acn.Helpers
{
    public class SlpUpdateEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Polls SLP for the devices of one service type. Nothing here starts a poll: 023 sets it up, stops and disposes it.
    /// </summary>
    public class SlpDeviceManager : IDisposable
    {
        public event EventHandler<SlpUpdateEventArgs> UpdateComplete;

        public event UnhandledExceptionEventHandler UnhandledException;

        public TimeSpan PollInterval { get; set; }

        public string ServiceType { get; set; }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
