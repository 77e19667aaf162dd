/*
 * Orders fixtures left to right by their raw X position alone.
 */
using Weltezo.Acw;

namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// A direction along the fixtures from left to right.
    /// </summary>
    public class ForwardsDirectionInfo : DirectionInfo
    {
        public const string ItemTypeId = "ForwardsDirection";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public override string DisplayName
        {
            get { return "Forwards"; }
        }

        public override float GetConvertedFixtureLocation(AcwFixtureLocation location, float maxX, float maxY)
        {
            // Returns X unchanged: with maxX 10, X 2 gives 2 and the leftmost fixture gives the
            // lowest value.
            return location.XPosition;
        }
    }
}
