using System;

namespace Weltezo.Titan.Controllers.Handles
{
	/// <summary>
	/// Class as simple container for a handle and a destination index.
	/// </summary>
	public class HandleAndDestinationIndex
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HandleAndDestinationIndex"/> class.
		/// </summary>
		public HandleAndDestinationIndex () { }

		/// <summary>
		/// Initializes a new instance of the <see cref="HandleAndDestinationIndex"/> class.
		/// </summary>
		/// <param name="handle">The handle.</param>
		/// <param name="destIndex">Index of the dest.</param>
		public HandleAndDestinationIndex(Handle handle, int destIndex) 
		{
			// The parameterless constructor leaves Handle null and DestinationIndex 0; this one
			// sets both values as given, without checks.
			this.Handle = handle;
			this.DestinationIndex = destIndex;
		}

        /// <summary>
        /// Gets or sets the handle.
        /// </summary>
        /// <value>
        /// The handle.
        /// </value>
		public Handle Handle { get; set; }

        /// <summary>
        /// Gets or sets the index of the destination.
        /// </summary>
        /// <value>
        /// The index of the destination.
        /// </value>
		public int DestinationIndex { get; set; }
	}
}
