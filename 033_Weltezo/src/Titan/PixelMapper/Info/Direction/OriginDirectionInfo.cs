using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// A direction that runs from a point of the grid (X, Y, as fractions of the grid): a line
    /// through it or a centre.
    /// </summary>
    public abstract class OriginDirectionInfo : DirectionInfo
    {
        [MenuProperty("X")]
        protected readonly MenuProperty<float> x = new MenuProperty<float>(0f) { Persist = true };

        [MenuProperty("Y")]
        protected readonly MenuProperty<float> y = new MenuProperty<float>(0f) { Persist = true };

        public float X
        {
            get => x.Value;
            set => x.Value = value;
        }

        public float Y
        {
            get => y.Value;
            set => y.Value = value;
        }
    }
}
