/*
 * Orders fixtures right to left by mirroring X against the grid's largest X.
 */
using Weltezo.Acw;

namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// A direction along the fixtures from right to left.
    /// </summary>
    public class BackwardsDirectionInfo : DirectionInfo
    {
        public const string ItemTypeId = "BackwardsDirection";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public override string DisplayName
        {
            get { return "Backwards"; }
        }

        public override float GetConvertedFixtureLocation(AcwFixtureLocation location, float maxX, float maxY)
        {
            // With maxX 10, a fixture at X 2 gives 8 and one at X 10 gives 0; Y and maxY are
            // ignored.
            return maxX - location.XPosition;
        }
    }
}
