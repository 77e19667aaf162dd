/*
 * Gives the distance between two points and from a point to a min/max box, plus the position each
 * stored item exposes.
 */
namespace Weltezo.General.Utilities.KDTree {

    public interface IDistanceFunctions {
        double Distance(double[] p1, double[] p2);
        double DistanceToRectangle(double[] point, double[] min, double[] max);
    }

    public interface IPositionalData {
        double[] Position {
            get;
        }
    }
}
