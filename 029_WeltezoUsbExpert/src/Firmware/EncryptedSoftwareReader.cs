/*
 * Reads a binary firmware image whose header holds a big-endian manufacturer id, a product id and
 * a version text, then returns the whole file as raw packets. Open must succeed before ReadLine.
 * Open wraps the base class's stream in a BinaryReader, parses the header, and rewinds the shared
 * stream, so the first packet starts at byte zero with the header included.
 */
using System;
using System.Text;
using System.IO;
using System.Net;


namespace Weltezo.UsbExpert.Firmware
{
	public class EncryptedSoftwareReader : SoftwareReader
	{
		private BinaryReader reader;
		
		//	packets of firmware data
		const int packetSoftwareSize = 56;

		int targetManufacturerId;
		int targetPid;
		string softwareVersion = String.Empty;

		public int TargetManufacturerId
		{
			get { return targetManufacturerId; }
			set { targetManufacturerId = value; }
		}
		public int TargetPid
		{
			get { return targetPid; }
			set { targetPid = value; }
		}
		public string SoftwareVersion
		{
			get { return softwareVersion; }
			protected set { softwareVersion = value; }
		}
		/// <summary>
		/// Header layout: a 16-bit manufacturer id at offset 0, a 16-bit pid at 2, 12 skipped
		/// bytes, then 64 version bytes from offset 16, cut at the first zero byte. Each 16-bit
		/// value is sign-extended, so values of 0x8000 and above read as negative.
		/// </summary>
		private void ReadHeader()
		{
			UTF7Encoding utf7 = new UTF7Encoding();

			reader.BaseStream.Seek(0, SeekOrigin.Begin);
			TargetManufacturerId = IPAddress.NetworkToHostOrder(reader.ReadInt16());
			TargetPid = IPAddress.NetworkToHostOrder(reader.ReadInt16());
			reader.BaseStream.Seek(12, SeekOrigin.Current);
			SoftwareVersion = ProcessVersionString(reader.ReadBytes(64), 1);

			hexFile.BaseStream.Seek(0, SeekOrigin.Begin);
		}

		public override bool Open(string filename)
		{
			if (base.Open(filename))
			{
				reader = new BinaryReader(hexFile.BaseStream);
				ReadHeader();
				return true;
			}
			return false;
		}

		public override void Close()
		{
			reader = null;
			base.Close();
		}

		/// <summary>
		/// Packets carry no address or record code. The last packet holds whatever remains: a
		/// 120-byte file gives packets of 56, 56 and 8 bytes.
		/// </summary>
		public override bool ReadLine(out int address, out int recordCode, out byte[] data)
		{
			address = 0;
			recordCode = 0;
			int byteCount = Math.Min(packetSoftwareSize, (int)(reader.BaseStream.Length - reader.BaseStream.Position));

			if (byteCount > 0)
			{
				data = reader.ReadBytes(byteCount);
				Position = (int)reader.BaseStream.Position;
				return true;				
			}
			data = null;
			return false;
		}

		public static string ProcessVersionString(byte[] versionData, int parts)
		{
			return ProcessVersionString(versionData, 0, parts);
		}

		/// <summary>
		/// Zero bytes are overwritten with spaces in the caller's array. The scan stops at the zero
		/// that closes the requested number of parts: for "AB\0CD\0" with parts 2, the result is
		/// "AB CD". If too few zeros are found, the text runs to the end.
		/// </summary>
		public static string ProcessVersionString(byte[] versionData, int start, int parts)
		{
			UTF7Encoding utf7 = new UTF7Encoding();
			int nullChar;

			for (nullChar = start; nullChar < versionData.Length; nullChar++)
			{
				if (versionData[nullChar] == 0)
				{
					versionData[nullChar] = 32;
					if (parts <= 1)
					{
						break;
					}
					parts--;
				}
			}
			return utf7.GetString(versionData).Substring(start, nullChar - start).Replace("_", " ").Replace("ÿ", "");
		}
	}
}
