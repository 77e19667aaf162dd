namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// A direction that runs from a point of the grid (X, Y, as fractions of the grid): a line
    /// through it or a centre.
    /// </summary>
    public abstract class OriginDirectionInfo : DirectionInfo
    {
        public abstract float X { get; set; }

        public abstract float Y { get; set; }
    }
}
