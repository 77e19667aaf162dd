/*
 * Converts CIE 1931 XYZ to RGB through To, and back through From.
 */
namespace Weltezo.General.Utilities.Colour {

    public interface ISpaceTransform {
        RGB To(CIE1931_XYZ colour);
        CIE1931_XYZ From(RGB triple);
    }
}
