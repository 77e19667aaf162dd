using System.Text;


namespace Weltezo.UsbExpert.Firmware
{
    public class HexSoftwareReader : SoftwareReader
    {
        public override bool ReadLine(out int address, out int recordCode, out byte[] data)
        {
            data = null;
            address = 0;
            recordCode = 0;

            string hexString = hexFile.ReadLine();
            if (hexString == null)
                return false;
            // Counts one character for the line terminator.
            Position += hexString.Length + 1;

            // 11 is the minimum record length: the colon, the count, the address, the type and the
            // checksum.
            if ((hexString.Substring(0, 1) == ":") && (hexString.Length > 11))
            {
                // 2 hex digits - so number of bytes in data field can only be 0..255
                int byteCount = int.Parse(hexString.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                address = int.Parse(hexString.Substring(3, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                recordCode = int.Parse(hexString.Substring(7, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                // Uses the offset set by the most recent type 4 record.
                address += addressOffset;

                // Check that we have enough hex digits to pull out the number of bytes represented at the start
                if (hexString.Length < (byteCount * 2) + 11)
                {
                    // Returning false ends the caller's read loop, so records after a short or
                    // malformed line are never seen.
                    return false;
                }

                // recordType 4 (exteneded address) contains the 16 most significant bits of the all addresses for following lines
                // all other addresses only address 1..16 of the 32-bits allowed
                // so only 32-bit addresses aree theoretically allowed
                if (recordCode == 4)
                {
                    // For example, the data "00F0" gives 0x00F00000, the start of the EEPROM area
                    // in PanelMemoryAddresses.
                    addressOffset = int.Parse(hexString.Substring(9, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                    // <<16 as it should be the top 16-bit
                    addressOffset <<= 16;
                }
                else
                {
                    // Data stays null for type 4 records.
                    data = HexStringToByteArray(hexString.Substring(9, byteCount * 2));

                }
            }
            else
            {
                return false;
            }
            return true;
        }

        public static string ProcessVersionString(byte[] versionData)
        {
            UTF7Encoding utf7 = new UTF7Encoding();
            // Every NUL becomes a space and nothing is cut off, so a padded field keeps its
            // trailing spaces. This changes the caller's array.
            for (int nullChar = 0; nullChar < versionData.Length; nullChar++)
            {
                if (versionData[nullChar] == 0)
                {
                    versionData[nullChar] = 32;
                }
            }
            return utf7.GetString(versionData);
        }
    }
}
