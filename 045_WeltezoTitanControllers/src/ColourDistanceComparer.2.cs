using System;
using System.Collections.Generic;
using System.Drawing;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Two colours are equal when their rounded RGBA distance is at most MatchDistance. For
    /// example, (0,0,0,255) and (3,4,0,255) are 5 apart, so they match only when MatchDistance is 5
    /// or more.
    /// </summary>
    public class ColourDistanceComparer : IEqualityComparer<Color>
    {
        /// <summary>
        /// Gets or sets the match distance.
        /// </summary>
        /// <value>
        /// The match distance.
        /// </value>
        public Int32 MatchDistance { get; set; }

        #region IEqualityComparer<Color> Members

        /// <summary>
        /// Equalses the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public bool Equals(Color x, Color y)
        {
            // Math.Round rounds halves to even, so a distance of 4.5 counts as 4 and 5.5 counts as
            // 6.
            return Math.Round(GetDistance(x, y)) <= MatchDistance;
        }

        /// <summary>
        /// The distance measure between the two colours.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private Double GetDistance(Color x, Color y)
        {
            // rmean holds the red difference. Each difference lies in -255..255.
            Int32 rmean = y.R - x.R;
            Int32 gdif = y.G - x.G;
            Int32 bdif = y.B - x.B;
            Int32 adif = y.A - x.A;

            // The largest possible sum is 4 * 255 * 255 = 260100, so the Int32 arithmetic cannot
            // overflow.
            return Math.Sqrt((Double)(rmean*rmean + gdif*gdif + bdif*bdif + adif*adif));
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public Int32 GetHashCode(Color obj)
        {
            // Matching colours can fall in different bands, so every colour shares one hash code.
            return 0;
        }

        #endregion
    }
}
