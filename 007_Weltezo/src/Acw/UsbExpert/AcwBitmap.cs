using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
	///<summary>
	///An image carried as GIF encoded bytes.
	///</summary>
	[DataContract]
	public class AcwBitmap
	{
		byte[] data;

		/// <summary>
		/// The image is re-encoded as GIF whatever its source format, so colour depth may be
		/// reduced to the GIF palette.
		/// </summary>
		public AcwBitmap(Image bitmap)
		{
			var ms = new MemoryStream();
			bitmap.Save(ms, ImageFormat.Gif);
			data = ms.ToArray();
		}

		public AcwBitmap(byte[] data)
		{
			ByteData = data;
		}

		///<summary>
		///Gets/sets the encoded image data.
		///</summary>
		[DataMember]
		public byte[] ByteData
		{
			get { return data; }
			set { data = value; }
		}

		/// <summary>
		/// The stream is left open because GDI+ needs it for the lifetime of the returned bitmap.
		/// </summary>
		public static Bitmap LocalBitmap(AcwBitmap source)
		{
			return (Bitmap)Image.FromStream(new MemoryStream(source.ByteData));
		}
	}
}
