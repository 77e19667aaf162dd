/*
 * Holds a stack region's id, display name and optional grid position, taken either from explicit
 * values or from a ScreenLayoutStackRegion. Regions can be laid out in a row by placing each one
 * after the previous.
 */
using System.Drawing;

namespace Weltezo.Screens.Layout.Stack
{
    public class LoadedStackRegion
    {
        public LoadedStackRegion(string id, string name, Point? position)
        {
            Id = id;
            DisplayName = name;
            Position = position;
        }

        public LoadedStackRegion(ScreenLayoutStackRegion region)
        {
            Id = region.RegionId;
            DisplayName = region.Name;
            Position = region.Position;
        }

        public string Id { get; protected set; }
        public string DisplayName { get; protected set; }
        public Point? Position { get; protected set; }
        /// <summary>
        /// Null when no position is set.
        /// </summary>
        public int? XPosition => Position?.X;
        public int? YPosition => Position?.Y;

        /// <summary>
        /// With no previous region the position is (0,0); otherwise it is one column to the right
        /// on the same row, e.g. after (3,1) comes (4,1). The previous region must have a position.
        /// </summary>
        public void SetPositionAfterPrevious(LoadedStackRegion previous)
        {
            Position = (previous == null)?new Point(0, 0) : new Point(previous.Position.Value.X + 1, previous.Position.Value.Y);
        }
    }
}
