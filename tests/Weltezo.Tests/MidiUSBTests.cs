using System;
using System.Collections.Generic;
using Weltezo.MidiUSB;
using Weltezo.WinUSB;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// 032: the MIDI ports come up as pseudo-USB devices, and bytes written to a device's pipe come back as
    /// MIDI messages (the Sanford stand-in's loopback port).
    /// </summary>
    public class MidiUSBTests
    {
        [Fact]
        public void ManagerAttachesEachPortAndItsPipeCarriesMessagesBothWays()
        {
            var attached = new List<MidiUSBDevice>();
            var received = new List<byte[]>();
            using (var manager = new MidiUSBManager(Guid.NewGuid()))
            {
                manager.DeviceAttached += (s, e) => attached.Add((MidiUSBDevice)e.UsbDevice);
                manager.Start(new[] { 0x10 });
                var device = Assert.Single(attached);
                Assert.Equal(new object[] { "Loopback MIDI", (ushort)0x0AD8, (ushort)0x10 }, new object[] { device.Description, device.VendorId, device.ProductId });

                device.NewData += (pipe, status, data, length, time) => received.Add(data);
                device.StartTransfer();
                device.Write(new byte[] { 0x93, 0x40, 0x7F }, 0, 3);
                device.Write(new byte[] { 0xFF, 0xC2, 0x05, 0xEE }, 1, 2);
                device.Write(new byte[] { 0xF0, 0x7E, 0xF7, 0x00 }, 0, 3);
                device.StopTransfer();
                device.Write(new byte[] { 0x80, 0x40, 0x00 }, 0, 3);
                // disposed while a transfer runs: the manager's dispose releases the input port too
                device.StartTransfer();
            }
            Assert.Equal(new[] { new byte[] { 0x93, 0x40, 0x7F }, new byte[] { 0xC2, 0x05 }, new byte[] { 0xF0, 0x7E, 0xF7 } }, received);
            using (var again = new MidiUSBDevice("Loopback MIDI", 0))
            {
                again.StartTransfer();
                Assert.True(again.IsInUse());
            }
            Assert.Throws<InvalidOperationException>(() => new MidiUSBManager(Guid.Empty).Start(new int[0]));
        }
    }
}
