/*
 * Holds one window geometry in layout units and compares it with a given geometry by exact float
 * equality of all four values.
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

		public bool Equals(float x, float y, float width, float height) {
			return (X == x) && (Y == y) && (Width == width) && (Height == height);
		}
	}
}
