using System;
using Weltezo.Acw;

namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// A direction from both ends of the row in to its middle.
    /// </summary>
    public class EndsInLinearDirectionInfo : DirectionInfo
    {
        public const string ItemTypeId = "EndsInLinearDirection";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public override string DisplayName
        {
            get { return "Ends In"; }
        }

        public override float GetConvertedFixtureLocation(AcwFixtureLocation location, float maxX, float maxY)
        {
            return Math.Min(location.XPosition, maxX - location.XPosition);
        }
    }
}
