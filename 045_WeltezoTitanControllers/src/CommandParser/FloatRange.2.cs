using System;

namespace Weltezo.Titan.Controllers.CommandParser
{
	public class FloatRange
	{
		/// <summary>
		/// hasMinor backs HasMin and hasMajor backs HasMax. The flags, not the -1 values, record
		/// whether an end was set.
		/// </summary>
		private Boolean hasMinor 		    = false;
		private Boolean hasMajor 		    = false;
        private Single min				    = -1;
        private Single max				    = -1;
		
        /// <summary>
        /// Gets or sets the min.
        /// </summary>
        /// <value>
        /// The min.
        /// </value>
        public Single Min
		{
			get { return min; }
			// Assigning any value marks the end as present. Clearing HasMin later leaves the
			// stored value in place.
			set { min = value; HasMin = true; }
		}

		/// <summary>
		/// Gets or sets the max.
		/// </summary>
		/// <value>
		/// The max.
		/// </value>
        public Single Max
        {
	        get { return max; }
	      	set { max = value; HasMax = true; }
        }

		/// <summary>
		/// Gets or sets a value indicating whether this instance has min.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has min; otherwise, <c>false</c>.
		/// </value>
		public Boolean HasMin
		{
			get { return hasMinor; }
			set { hasMinor = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has max.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has max; otherwise, <c>false</c>.
		/// </value>
		public Boolean HasMax 
		{
			get { return hasMajor; }
			set { hasMajor = value; }
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// The result is "2 THRO 5" with both ends, " THRO 5" (with a leading space) with only
			// a max, and empty with neither. Numbers use the current culture.
			String rangeStr = string.Empty;
			
			if (HasMin)
				rangeStr += Min;
			
			if (HasMax)
				rangeStr += " THRO " + Max;
			
			return rangeStr;
		}
	}
}
