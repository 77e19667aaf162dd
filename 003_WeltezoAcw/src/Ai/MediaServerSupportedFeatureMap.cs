/*
 * Lists which media-server features are supported as data-contract flags and provides a static
 * preset, AiFeatures.
 */
namespace Weltezo.Acw.Ai
{
	using System.Runtime.Serialization;

	[DataContract]
	public class MediaServerSupportedFeatureMap
	{
		[DataMember]
		public bool ScreenSurfaceCreationAndDeletion { get; set; }

		[DataMember]
		public bool ScreenSurfaceManipulation { get; set; }

		[DataMember]
		public bool ScreenLayerCreationAndDeletion { get; set; }

		[DataMember]
		public bool PrismSurfaceCreationAndDeletion { get; set; }

		[DataMember]
		public bool PrismSurfaceManipulation { get; set; }

		[DataMember]
		public bool PrismLayerCreationAndDeletion { get; set; }

		[DataMember]
		public bool RegionOverlays { get; set; }

		[DataMember]
		public bool PositionOverlay { get; set; }

		[DataMember]
		public bool AddBank { get; set; }

		/// <summary>
		/// Enables screen surface creation, manipulation and layer changes, region and position
		/// overlays, and adding banks; all three prism features are off. The instance is shared and
		/// its properties are settable, so changing one changes it for every user.
		/// </summary>
		public static readonly MediaServerSupportedFeatureMap AiFeatures = new MediaServerSupportedFeatureMap()
		{
			ScreenSurfaceCreationAndDeletion = true,
			ScreenSurfaceManipulation = true,
			ScreenLayerCreationAndDeletion = true,
			PrismSurfaceCreationAndDeletion = false,
			PrismSurfaceManipulation = false,
			PrismLayerCreationAndDeletion = false,
			RegionOverlays = true,
			PositionOverlay = true,
			AddBank = true
		};
	}
}
