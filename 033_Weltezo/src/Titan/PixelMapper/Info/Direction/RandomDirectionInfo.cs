using System;
using Weltezo.Acw;

namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// A random order: each fixture gets a place of its own anywhere along the row.
    /// </summary>
    public class RandomDirectionInfo : DirectionInfo
    {
        public const string ItemTypeId = "RandomDirection";

        private readonly Random random = new Random();

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public override string DisplayName
        {
            get { return "Random"; }
        }

        public override float GetConvertedFixtureLocation(AcwFixtureLocation location, float maxX, float maxY)
        {
            return (float)(random.NextDouble() * maxX);
        }
    }
}
