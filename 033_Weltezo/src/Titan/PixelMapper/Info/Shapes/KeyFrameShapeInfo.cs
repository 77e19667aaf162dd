using System.Collections.Generic;

namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// A shape that runs through key frames along its cycle.
    /// </summary>
    public class KeyFrameShapeInfo : ShapeInfo
    {
        /// <summary>
        /// new hides ShapeInfo.ItemTypeId, and TypeId here returns this one instead.
        /// </summary>
        public new const string ItemTypeId = "KeyFrameShape";

        public static readonly EffectTypeIdentifier TypeIdentifier = new EffectTypeIdentifier { TypeId = ItemTypeId };

        public KeyFrameShapeInfo()
        {
            // KeyFrames is set by its initialiser before this body runs, and ShapeInfo has already
            // registered its layers and direction.
            RegisterChildren("keyFrames", KeyFrames);
        }

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public IList<KeyFrameInfo> KeyFrames { get; } = new List<KeyFrameInfo>();
    }
}
