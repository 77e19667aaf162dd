namespace Weltezo.Acw.Graphics
{
    /// <summary>
    /// Image encodings a graphic can be supplied in.
    /// </summary>
    public enum GraphicFormats
    {
        Raw,
        Bitmap,
        JpegImage,
        PngImage,
        RGB,
        ScribbleIcon,
        Jpeg = JpegImage,
        JPEG = JpegImage,
        /// <summary>
        /// Raw pixels, three bytes (red, green, blue) each.
        /// </summary>
        BitmapRgb24 = RGB
    }
}
