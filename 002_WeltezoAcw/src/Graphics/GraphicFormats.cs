/*
 * Lists the encodings a graphic's data can be held in.
 */
namespace Weltezo.Acw.Graphics
{
    public enum GraphicFormats
    {
        Raw,
        Bitmap,
        JpegImage,
        PngImage,
        RGB,
        ScribbleIcon
    }
}
