/*
 * Tests the panel firmware catalogue and its two image readers on files written to temporary
 * folders. Record and WriteHex build Intel hex text whose EEPROM records hold board type, PID and
 * version, and WriteBin builds a packaged binary image with the PID and version at fixed offsets.
 * The catalogue test scans a folder of these files and checks which image is picked for each PID
 * and board type and how a panel's version compares with it. The reader tests call Open, ReadLine
 * and Close directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Weltezo.UsbExpert;
using Weltezo.UsbExpert.Firmware;
using Xunit;
using Age = Weltezo.UsbExpert.Firmware.PanelSoftwareCatalogue.Age;

namespace Weltezo.Tests
{
    public class FirmwareCatalogueTests
    {
        /// <summary>An Intel hex record (the readers do not check the checksum).</summary>
        private static string Record(int address, int type, byte[] data) =>
            $":{data.Length:X2}{address:X4}{type:X2}{string.Concat(data.Select(b => b.ToString("X2")))}00";

        /// <summary>A hex image with the board type, PID (0 = none) and version in its EEPROM records.</summary>
        private static void WriteHex(string path, int type, int pid, string version) =>
            File.WriteAllLines(path, new[]
            {
                Record(0, 4, new byte[] { 0x00, 0xF0 }),
                Record(0x00, 0, new[] { (byte)type }),
                Record(0x10, 0, new[] { (byte)(pid >> 8), (byte)pid }),
                Record(0x20, 0, Encoding.ASCII.GetBytes(version)),
                ":00000001FF",
            });

        /// <summary>A packaged image: big-endian manufacturer and PID, 12 bytes, then the version.</summary>
        private static void WriteBin(string path, int pid, string version)
        {
            var image = new byte[200];
            // The PID goes in big-endian, so 0x123 writes 0x01 at byte 2 and 0x23 at byte 3; bytes
            // 0 and 1 stay zero.
            image[2] = (byte)(pid >> 8);
            image[3] = (byte)pid;
            // The version starts at offset 16, after the 4 bytes of manufacturer and PID and the
            // 12 further bytes.
            Encoding.ASCII.GetBytes(version).CopyTo(image, 16);
            File.WriteAllBytes(path, image);
        }

        [Fact]
        public void CatalogueFindsTheNewestImageForAPanel()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // Panel 0x120 has a May hex image and a June packaged image, so the packaged one is
            // expected to be picked.
            WriteHex(Path.Combine(folder, "a.hex"), 5, 0x120, "2019-05-01");
            WriteBin(Path.Combine(folder, "a.bin"), 0x120, "2019-06-01");
            // For panel 0x130 the packaged image is older than the hex image, so the hex image
            // should stay.
            WriteHex(Path.Combine(folder, "b.hex"), 5, 0x130, "2019-05-01");
            WriteBin(Path.Combine(folder, "b.bin"), 0x130, "2019-01-01");
            // PID 0 means none, so this image can only be matched on board type 7.
            WriteHex(Path.Combine(folder, "c.hex"), 7, 0, "2019-05-01");

            var catalogue = new PanelSoftwareCatalogue();
            // Find scans the folder once, and GetSoftwareUpdate and CheckVersion answer from what
            // it found.
            catalogue.Find(folder);

            // a packaged image replaces a hex one only when it is not older
            Assert.EndsWith("a.bin", catalogue.GetSoftwareUpdate(0x120, 5).Filename);
            Assert.EndsWith("b.hex", catalogue.GetSoftwareUpdate(0x130, 5).Filename);
            // an image without a PID is found by board type; nothing matches an unknown panel
            Assert.EndsWith("c.hex", catalogue.GetSoftwareUpdate(0x999, 7).Filename);
            Assert.Null(catalogue.GetSoftwareUpdate(0x999, 9));

            // The result is the panel's version compared with the chosen image, a.bin dated
            // 2019-06-01: a May version is Older and a June version is Same.
            Assert.Equal(Age.Older, catalogue.CheckVersion(0x120, 5, "2019-05-01", true));
            Assert.Equal(Age.Same, catalogue.CheckVersion(0x120, 5, "2019-06-01", true));
            Assert.Equal(Age.Newer, catalogue.CheckVersion(0x120, 5, "2020-01-01", true));
            // A version that is not a date, an empty version and a panel with no image all give
            // Unknown.
            Assert.Equal(Age.Unknown, catalogue.CheckVersion(0x120, 5, "not a date", true));
            Assert.Equal(Age.Unknown, catalogue.CheckVersion(0x120, 5, "", true));
            Assert.Equal(Age.Unknown, catalogue.CheckVersion(0x999, 9, "2019-05-01", true));
            // Passing false as the last argument, or the UsbMidi PID even when it is true, gives
            // Unsupported whatever the version.
            Assert.Equal(Age.Unsupported, catalogue.CheckVersion(0x120, 5, "2019-05-01", false));
            Assert.Equal(Age.Unsupported, catalogue.CheckVersion((int)UsbExpertPids.UsbMidi, 5, "2019-05-01", true));
        }

        [Fact]
        public void HexReaderReadsDataRecordsAndExtendedAddress()
        {
            var path = Path.GetTempFileName();
            // Four records: 4 data bytes at 0, a type-4 extended-address record holding 0x00F0, 2
            // data bytes at 0, and a record whose count says 4 bytes but which carries only 3.
            File.WriteAllLines(path, new[] { ":0400000001020304F2", ":0200000400F00A", ":02000000AABB99", ":04001000010203" });
            var reader = new HexSoftwareReader();
            Assert.True(reader.Open(path));
            Assert.True(reader.ReadLine(out int address, out int code, out byte[] data));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, data);
            // The extended-address record is returned as well, with its type in code.
            Assert.True(reader.ReadLine(out address, out code, out data));
            Assert.Equal(4, code);
            Assert.True(reader.ReadLine(out address, out code, out data));
            // After the type-4 record, the next data record's address 0 comes back as EEPROMStart,
            // so the extended address is folded into later addresses.
            Assert.Equal((int)PanelMemoryAddresses.EEPROMStart, address);
            // a record shorter than its byte count ends the reading
            Assert.False(reader.ReadLine(out address, out code, out data));
            reader.Close();
            // A missing file is reported by Open returning false.
            Assert.False(new HexSoftwareReader().Open(path + ".missing"));
        }

        [Fact]
        public void PackagedReaderReadsItsHeaderAndPackets()
        {
            var path = Path.GetTempFileName();
            WriteBin(path, 0x123, "2019-06-01_b");
            var reader = new EncryptedSoftwareReader();
            Assert.True(reader.Open(path));
            Assert.Equal(0x123, reader.TargetPid);
            // The underscore in the stored version is read back as a space.
            Assert.Equal("2019-06-01 b", reader.SoftwareVersion);
            // 56-byte packets from the start of the file, the last one with the rest
            int packets = 0, bytes = 0;
            // The address and code outputs are discarded; only the packet sizes are counted.
            while (reader.ReadLine(out _, out _, out byte[] data))
            {
                packets++;
                bytes += data.Length;
            }
            // The 200-byte image gives 56 + 56 + 56 + 32 bytes.
            Assert.Equal((4, 200), (packets, bytes));
            reader.Close();
        }
    }
}
