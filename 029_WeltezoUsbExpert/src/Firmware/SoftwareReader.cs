/*
 * Base for firmware file readers: it opens the file as a StreamReader that subclasses read
 * through, tracks the read position, and keeps an address offset carried between ReadLine calls.
 * Open returns false when the file does not exist.
 */
using System;
using System.IO;

namespace Weltezo.UsbExpert.Firmware
{
	public abstract class SoftwareReader
	{
		protected StreamReader hexFile;
		protected int addressOffset = 0;
		protected int position = 0;

		public abstract bool ReadLine(out int address, out int recordCode, out byte[] data);

		public virtual bool Open(string filename)
		{
			if (new FileInfo(filename).Exists)
			{
				hexFile = new StreamReader(filename);
				this.Position = 0;
			}
			else
			{
				return false;
			}
			return true;
		}

		public virtual void Close()
		{
			if (this.hexFile != null)
			{
				this.hexFile.Close();
			}
		}

		public int Position
		{
			get { return position; }
			protected set { this.position = value; }
		}
		public int Length
		{
			get { return (int)hexFile.BaseStream.Length; }
		}

		/// <summary>
		/// Each pair of hex digits becomes one byte, so "0A1F" gives {0x0A, 0x1F}; an odd trailing
		/// digit is dropped.
		/// </summary>
		static public byte[] HexStringToByteArray(String HexString)
		{
			byte[] ByteArray;
			int NumberChars = HexString.Length / 2;
			ByteArray = new byte[HexString.Length / 2];
			for (int i = 0; i < NumberChars; i++)
			{
				ByteArray[i] = byte.Parse(HexString.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			}
			return ByteArray;
		}
	}
}
