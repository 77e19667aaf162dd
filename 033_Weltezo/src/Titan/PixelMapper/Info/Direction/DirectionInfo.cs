using System.IO;
using Weltezo.Acw;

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
        public abstract override string DisplayName { get; }

        /// <summary>
        /// The place of a fixture along the direction, in the units of the fixture grid, for a
        /// grid whose largest positions are maxX and maxY; fixtures are ordered by it.
        /// </summary>
        public abstract float GetConvertedFixtureLocation(AcwFixtureLocation location, float maxX, float maxY);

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
