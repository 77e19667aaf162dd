using System.Windows.Media;

namespace Weltezo.Titan.PixelMapper
{
    /// <summary>
    /// The store that picture elements take their images from, by Titan id (the console's icon
    /// controller is one).
    /// </summary>
    public interface IPixelMapperGraphic
    {
        ImageSource GetImageSourceFromStore(int titanId);
    }
}
