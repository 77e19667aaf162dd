namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// A block shape: fixed values over its fixtures.
    /// </summary>
    public class BlockShapeInfo : ShapeInfo
    {
        public new const string ItemTypeId = "BlockShape";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }
}
