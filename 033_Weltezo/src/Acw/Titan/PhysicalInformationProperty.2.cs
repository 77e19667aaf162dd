/*
 * Collects the string id of every physical-information value as constants, grouped into common,
 * position and orientation, fixture and box values. The fixture, box and location classes declare
 * their own constants with matching strings, so both sets must keep equal strings for an id from
 * one to name the other's property.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// MenuProperty Ids
	/// </summary>
	[DataContract]
	public class PhysicalInformationProperty
	{
		// common
		public const string Id="Id";
		public const string Legend="Legend";
		/// <summary>
		/// The constant is named Icon but its value is "IconId", so callers must use the constant,
		/// not the member name, as the id.
		/// </summary>
		public const string Icon="IconId";
		public const string Halo="Halo";
		public const string UserNumber = "UserNumber";
		public const string CaptureReference = "CaptureReference";

		// pos / orient
		public const string PositionX = "PositionX";
		public const string PositionY = "PositionY";
		public const string PositionZ = "PositionZ";
		public const string OrientationX = "OrientationX";
		public const string OrientationY = "OrientationY";
		public const string OrientationZ = "OrientationZ";

		// fixture
		public const string LinkedTitanId = "LinkedTitanId";
		public const string Red = "Red";
		public const string Green = "Green";
		public const string Blue = "Blue";
		public const string Zoom = "Zoom";
		public const string Focus = "Focus";
		public const string HorizontalFrost = "HorizontalFrost";
		public const string VerticalFrost = "VerticalFrost";
        public const string ThrowsLight = "ThrowsLight";
        public const string InvertPan = "InvertPan";
        public const string InvertTilt = "InvertTilt";
		//box
		public const string Width = "Width";
		public const string Height = "Height";
		public const string Depth = "Depth";
		public const string Opacity="Opacity";
	}
}
