namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// A shape generated from a pattern.
    /// </summary>
    public class GeneratedShapeInfo : ShapeInfo
    {
        public new const string ItemTypeId = "GeneratedShape";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }
}
