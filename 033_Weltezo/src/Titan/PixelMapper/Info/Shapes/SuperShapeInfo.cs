namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// A shape made of other shapes, held as its layers.
    /// </summary>
    public class SuperShapeInfo : ShapeInfo
    {
        public new const string ItemTypeId = "SuperShape";

        public static readonly EffectTypeIdentifier TypeIdentifier = new EffectTypeIdentifier { TypeId = ItemTypeId };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }
}
