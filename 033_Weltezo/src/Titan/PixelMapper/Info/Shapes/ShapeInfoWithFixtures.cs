using System.Collections.Generic;

namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// A shape that runs over fixtures: all its fixtures, the groups it was given and the
    /// fixtures it was given one by one (outside those groups).
    /// </summary>
    public abstract class ShapeInfoWithFixtures : ShapeInfoBase
    {
        public List<int> FixtureIds { get; set; } = new List<int>();

        public List<int> GroupIds { get; set; } = new List<int>();

        public List<int> NonGroupFixtureIds { get; set; } = new List<int>();
    }
}
