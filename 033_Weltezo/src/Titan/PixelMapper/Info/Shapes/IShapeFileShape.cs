/*
 * Links a shape to a shape file: the id is read-only, while the legend can be set.
 */
namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    public interface IShapeFileShape
    {
        string ShapeFileId { get; }

        string ShapeFileLegend { get; set; }
    }
}
