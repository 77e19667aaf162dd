/*
 * Stores AcwColour as a byte blob. The colour writes itself through a BinaryWriter into a growable
 * MemoryStream and reads itself back through a BinaryReader over the stored bytes; ToArray still
 * works after the writer has closed the stream.
 */
using System.Linq;
using System.IO;
using Weltezo.Data.DbProperties;
using Weltezo.Acw.Titan;
using Weltezo.Acw;

namespace Weltezo.Titan.Data.Converters
{
	public class AcwColourDbTypeConverter : DbTypeConverter<byte[], AcwColour>
	{
		public override AcwColour ConvertFromDatabase(byte[] dbValue)
		{
			using (MemoryStream memory = new MemoryStream(dbValue))
			{
				using (BinaryReader reader = new BinaryReader(memory))
				{
					return AcwColour.Read(reader);
				}
			}
		}

		public override byte[] ConvertToDatabase(AcwColour nativeValue)
		{
			using (MemoryStream memory = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(memory))
				{
					nativeValue.Write(writer);
				}

				return memory.ToArray();
			}
		}
	}
}
