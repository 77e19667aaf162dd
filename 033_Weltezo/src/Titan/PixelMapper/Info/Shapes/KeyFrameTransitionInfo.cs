using System.IO;

namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// How a key-frame shape moves into a key frame. Stored in the show database as the blob
    /// Write gives and Read takes back.
    /// </summary>
    public abstract class KeyFrameTransitionInfo : EffectInfoBase
    {
        public void Write(BinaryWriter writer)
        {
            WriteBlob(writer);
        }

        public static KeyFrameTransitionInfo Read(BinaryReader reader)
        {
            return (KeyFrameTransitionInfo)ReadBlob(reader);
        }
    }

    /// <summary>
    /// A straight move from the previous key frame.
    /// </summary>
    public class LinearKeyFrameTransitionInfo : KeyFrameTransitionInfo
    {
        public const string ItemTypeId = "LinearTransition";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }
}
