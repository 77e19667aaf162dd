using System.Drawing;
using System.Drawing.Imaging;

namespace Weltezo.Screens.Framework
{
    /// <summary>
    /// A copy of an image prepared for drawing on one surface: premultiplied 32-bit pixels (the
    /// format GDI+ draws fastest) at the surface's resolution, so that it draws pixel for pixel.
    /// </summary>
    public class FastDrawBitmap
    {
        private readonly Bitmap image;

        public FastDrawBitmap(Image source, Graphics target)
        {
            image = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppPArgb);
            image.SetResolution(target.DpiX, target.DpiY);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
            }
        }

        public Image Image
        {
            get { return image; }
        }
    }
}
