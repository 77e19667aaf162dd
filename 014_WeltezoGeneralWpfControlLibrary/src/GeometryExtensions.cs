using System.Windows;

namespace Weltezo.General.WpfControlLibrary;

/// <summary>
/// Plane geometry helpers for drawing: straight lines as y = m x + c, midpoints and distances.
/// </summary>
public static class GeometryExtensions
{
    /// <summary>
    /// The slope m and intercept c of the line through two points with different X.
    /// </summary>
    public static void FindLine(Point start, Point end, out double m, out double c)
    {
        m = (end.Y - start.Y) / (end.X - start.X);
        c = start.Y - m * start.X;
    }

    /// <summary>
    /// The point of the line y = m x + c at this X.
    /// </summary>
    public static Point PointOnLine(this double x, double m, double c)
    {
        return new Point(x, m * x + c);
    }

    public static Point Midpoint(Point a, Point b)
    {
        return new Point((a.X + b.X) / 2.0, (a.Y + b.Y) / 2.0);
    }

    public static Point Midpoint(this Rect rect)
    {
        return Midpoint(rect.TopLeft, rect.BottomRight);
    }

    public static double Distance(this Point a, Point b)
    {
        return (b - a).Length;
    }
}
