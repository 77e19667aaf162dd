using System;
using Weltezo.Acw;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// A direction out from a point: a shape runs away from the centre (X, Y, as fractions of the
    /// grid) in every direction.
    /// </summary>
    public class RadialDirectionInfo : OriginDirectionInfo
    {
        public const string ItemTypeId = "RadialDirection";

        public RadialDirectionInfo()
        {
            x.DefaultValue = 0.5f;
            y.DefaultValue = 0.5f;
            x.Reset();
            y.Reset();
        }

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public override string DisplayName
        {
            get { return "Radial"; }
        }

        public override float GetConvertedFixtureLocation(AcwFixtureLocation location, float maxX, float maxY)
        {
            double dx = location.XPosition - X * maxX;
            double dy = location.YPosition - Y * maxY;
            return (float)Math.Round(Math.Sqrt(dx * dx + dy * dy), 4);
        }
    }
}
