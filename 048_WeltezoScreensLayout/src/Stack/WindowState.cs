/*
 * Mutable rectangle used for the window layout table. Equals is an overload taking four floats and
 * compares them exactly, so 0.99999 does not match 1.
 */
namespace Weltezo.Screens.Layout.Stack
{
    public class WindowState
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public WindowState(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public bool Equals(float x, float y, float width, float height)
        {
            return X == x && Y == y && Width == width && Height == height;
        }
    }
}
