namespace Weltezo.Titan.PixelMapper.Info.Direction
{
    /// <summary>
    /// The direction info that orders fixtures the way a Direction runs: a line through an edge,
    /// a corner or the middle, or a centre to run out from. Directions that are not such an order
    /// (None, EndsInLinear, Random) give null.
    /// </summary>
    public static class DirectionMaskFactory
    {
        public static DirectionInfo Create(Direction direction)
        {
            switch (direction)
            {
                case Direction.LeftToRight:
                    return Linear(0, 0, 0.5f);
                case Direction.RightToLeft:
                    return Linear(0, 1, 0.5f);
                case Direction.VerticalBlinds:
                    return Linear(0, 0.5f, 0.5f);
                case Direction.TopDown:
                    return Linear(90, 0.5f, 0);
                case Direction.BottomUp:
                    return Linear(90, 0.5f, 1);
                case Direction.HorizontalBlinds:
                    return Linear(90, 0.5f, 0.5f);
                case Direction.TopLeftIn:
                    return Linear(45, 0, 0);
                case Direction.BottomRightIn:
                    return Linear(45, 1, 1);
                case Direction.TopRightIn:
                    return Linear(135, 1, 0);
                case Direction.BottomLeftIn:
                    return Linear(135, 0, 1);
                case Direction.RadialMiddle:
                    return new RadialDirectionInfo { X = 0.5f, Y = 0.5f };
                case Direction.BottomMiddleUpRadial:
                    return new RadialDirectionInfo { X = 0.5f, Y = 1 };
                default:
                    return null;
            }
        }

        static LinearDirectionInfo Linear(float angle, float x, float y)
        {
            return new LinearDirectionInfo { Angle = angle, X = x, Y = y };
        }
    }
}
