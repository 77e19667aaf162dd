using System.Windows.Media;

namespace Weltezo.Screens.Touch.Helper
{
    /// <summary>
    /// Colour channels as values from 0 to 1, the form the effect editor's colour parameters take.
    /// </summary>
    public static class ColorExtensions
    {
        public static float GetNormalisedR(this Color colour) => colour.R / 255f;

        public static float GetNormalisedG(this Color colour) => colour.G / 255f;

        public static float GetNormalisedB(this Color colour) => colour.B / 255f;
    }
}
