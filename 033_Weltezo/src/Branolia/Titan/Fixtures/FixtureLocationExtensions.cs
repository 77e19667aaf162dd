using System.Drawing;
using System.Linq;

namespace Weltezo.Branolia.Titan.Fixtures
{
    public static class FixtureLocationExtensions
    {
        /// <summary>
        /// Calculates the physical extents using 0,0 as the position of the outer, parent BranoliaFixtureLocation.
        /// </summary>
        public static Rectangle GetBounds(this BranoliaFixtureLocation location)
        {
            // The top level sits at 0,0 unscaled; only sub-locations are placed by their
            // positions.
            return GetBounds(location, usePosition: false, scale: 1.0f);
        }
        
        /// <summary>
        /// Each level is at least 1x1 at its own position and grows to cover every sub-location.
        /// Sub-locations use the parent's SubLocationScale, not the caller's scale, and are not
        /// offset by the parent's position. Math.Round rounds halves to even, e.g. 2.5 becomes 2.
        /// </summary>
        public static Rectangle GetBounds(this BranoliaFixtureLocation location, bool usePosition, float scale)
        {
            // calculate bounds of current level
            Rectangle current = new Rectangle(
                usePosition ? (int) System.Math.Round(location.XPosition * scale) : 0,
                usePosition ? (int) System.Math.Round(location.YPosition * scale) : 0,
                1,
                1);

            // if the number of sub BranoliaFixtureLocations is more than 0, extend the above rectangle
            // to include position and bounds of every sub BranoliaFixtureLocation.
            if (location.SubLocations != null && location.SubLocations.Count > 0)
            {

                current = location.SubLocations.Values.Aggregate(
                    // first item in aggregate
                    current,
                    // merge each input rectangle and the result of the below selector function
                    (Rectangle r, BranoliaFixtureLocation pos) => Rectangle.Union(r, pos.GetBounds(true, location.SubLocationScale))
                );
            }

            return current;
        }
    }
}
