using System;
using Weltezo.Acw;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// A direction along a line: a shape runs away from the line through the origin (X, Y, as
    /// fractions of the grid) that is square to the angle (degrees, 0 runs left to right).
    /// </summary>
    public class LinearDirectionInfo : OriginDirectionInfo
    {
        public const string ItemTypeId = "LinearDirection";

        [MenuProperty("Angle")]
        protected readonly MenuProperty<float> angle = new MenuProperty<float>(0f) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public override string DisplayName
        {
            get { return "Linear"; }
        }

        public float Angle
        {
            get => angle.Value;
            set => angle.Value = value;
        }

        public override float GetConvertedFixtureLocation(AcwFixtureLocation location, float maxX, float maxY)
        {
            double radians = Angle * Math.PI / 180.0;
            double along = (location.XPosition - X * maxX) * Math.Cos(radians) + (location.YPosition - Y * maxY) * Math.Sin(radians);
            return (float)Math.Abs(Math.Round(along, 4));
        }
    }
}
