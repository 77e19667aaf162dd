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

    /// <summary>
    /// A move from the previous key frame along a curve set by its parameters.
    /// </summary>
    public class ParametricLinearKeyFrameTransitionInfo : KeyFrameTransitionInfo
    {
        public const string ItemTypeId = "ParametricLinearTransition";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// A move that follows a curve bounded by the two key frames (ease, ease both, bounce).
    /// </summary>
    public abstract class BoundedKeyFrameTransitionInfo : KeyFrameTransitionInfo
    {
    }

    public class EaseKeyFrameTransitionInfo : BoundedKeyFrameTransitionInfo
    {
        public const string ItemTypeId = "EaseTransition";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    public class EaseBothKeyFrameTransitionInfo : BoundedKeyFrameTransitionInfo
    {
        public const string ItemTypeId = "EaseBothTransition";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    public class BounceTransitionInfo : BoundedKeyFrameTransitionInfo
    {
        public const string ItemTypeId = "BounceTransition";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }
}
