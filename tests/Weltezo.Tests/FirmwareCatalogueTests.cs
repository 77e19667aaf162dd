using System.IO;
using Weltezo.UsbExpert.Firmware;
using Xunit;

namespace Weltezo.Tests
{
    public class FirmwareCatalogueTests
    {
        [Fact]
        public void HexReaderReadsDataRecordsAndExtendedAddress()
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { ":0400000001020304F2", ":0200000400F00A", ":02000000AABB99", ":00000001FF" });
            var reader = new HexSoftwareReader();
            Assert.True(reader.Open(path));
            Assert.True(reader.ReadLine(out int address, out int code, out byte[] data));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, data);
            Assert.True(reader.ReadLine(out address, out code, out data));
            Assert.Equal(4, code);
            Assert.True(reader.ReadLine(out address, out code, out data));
            Assert.Equal((int)PanelMemoryAddresses.EEPROMStart, address);
            reader.Close();
        }
    }
}
