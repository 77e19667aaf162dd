/*
 * Pairs fixture locations with one colour sample each. The constructor copies the locations and
 * allocates a fresh colour per location. ZipLocationsWithColourData then joins the two by position
 * into (location id, colour) pairs.
 */
namespace Weltezo.Acw.Ai
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	/// <summary>
	/// Represents pixel colour data for AI related colour sampling. 
	/// </summary>
	[DataContract]
	public class MediaServerPixelData : IExtensibleDataObject
	{
		private List<AcwFixtureLocation> locations;
		private AcwColour[] pixelSamples;

		/// <summary>
		/// These members are read-only to callers. The serializer sets them through their private
		/// setters.
		/// </summary>
		[DataMember]
		public List<AcwFixtureLocation> Locations { get { return this.locations; } private set { this.locations = value; } }

		[DataMember]
		public AcwColour[] PixelSamples { get { return this.pixelSamples; } private set { this.pixelSamples = value; } }

		public MediaServerPixelData(IEnumerable<AcwFixtureLocation> fixLocations)
		{
			// ToList copies the input, so the array below is sized to match it; a null argument
			// throws.
			this.locations = fixLocations.ToList();
			this.pixelSamples = new AcwColour[this.locations.Count];
			// Fills every slot so that no sample is left at its default value.
			for (int i = 0; i < this.PixelSamples.Length; i++)
			{
				this.PixelSamples[i] = new AcwColour();
			}
		}

		public IEnumerable<Tuple<int, AcwColour>> ZipLocationsWithColourData()
		{
			// Zip stops at the shorter sequence, so if deserialized data has unequal lengths the
			// extra items are dropped; pairs are produced lazily.
			return this.pixelSamples.Zip(Locations, (pixel, location) => new Tuple<int, AcwColour>(location.Id, pixel));
		}

		#region IExtensibleDataObject Members
		private ExtensionDataObject extensionDataField;

		public ExtensionDataObject ExtensionData
		{
			get
			{
				return extensionDataField;
			}

			set
			{
				extensionDataField = value;
			}
		}
		#endregion
	}
}
