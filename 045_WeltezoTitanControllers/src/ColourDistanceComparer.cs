namespace Weltezo.Titan.Controllers
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	public class ColourDistanceComparer : IEqualityComparer<Color>
	{
		public int MatchDistance { get; set; }

		#region IEqualityComparer<Color> Members

		public bool Equals(Color x, Color y)
		{
			// The distance is rounded before comparing. Colours 3 apart in red and 4 apart in
			// green are 5 apart and match when MatchDistance is 5 or more.
			return Math.Round(GetDistance(x, y)) <= MatchDistance;
		}

		/// <summary>
		/// Gets the distance/different between two colours
		/// </summary>
		/// <param name="x">The first colour</param>
		/// <param name="y">Second Colour</param>
		/// <returns>Distance between the colours</returns>
		private double GetDistance(Color x, Color y)
		{
			int rdiff = y.R - x.R;
			int gdiff = y.G - x.G;
			int bdiff = y.B - x.B;
			int adiff = y.A - x.A;

			return Math.Sqrt(rdiff * rdiff + gdiff * gdiff + bdiff * bdiff + adiff * adiff);
		}

		public int GetHashCode(Color obj)
		{
			// Each channel becomes 0 to 4. For example, 100 / 64 rounds to 2.
			double R = Math.Round(((double)obj.R) / 64);
			double G = Math.Round(((double)obj.G) / 64);
			double B = Math.Round(((double)obj.B) / 64);
			double A = Math.Round(((double)obj.A) / 64);

			return (int)(R + (G * 256) + (B * 65536) + (A));
		}

		#endregion
	}
}
