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
			// Matching colours can fall in different bands, so every colour shares one hash code.
			return 0;
		}

		#endregion
	}
}
