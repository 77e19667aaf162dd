using System.IO;

namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// The way a shape runs over its fixtures; its kinds derive from it. Stored in the show
    /// database as the blob Write gives and Read takes back.
    /// </summary>
    public abstract class DirectionInfo : EffectInfoBase
    {
        /// <summary>
        /// The name of the direction as shown to the user.
        /// </summary>
        public abstract string DisplayName { get; }

        public void Write(BinaryWriter writer)
        {
            WriteBlob(writer);
        }

        public static DirectionInfo Read(BinaryReader reader)
        {
            return (DirectionInfo)ReadBlob(reader);
        }
    }
}
