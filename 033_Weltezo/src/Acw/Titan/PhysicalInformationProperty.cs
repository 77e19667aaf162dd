using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
   /// <summary>
    /// Name of the properties of the <see cref="PhysicalInformationProperty"/> type.
    /// </summary>
    [DataContract]
    public class PhysicalInformationProperty
    {
        /// <summary>
        /// Path value to modify the Id value of an <see cref="PhysicalInformation"></see>.
        /// Value can only be read
        /// </summary>
        public const string Id = "Id";

        /// <summary>
        /// Path value to modify the Legend value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Legend = "Legend";

        /// <summary>
        /// Path value to modify the Icon value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Icon = "IconId";

        /// <summary>
        /// Path value to modify the Halo value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Halo = "Halo";

        /// <summary>
        /// Path value to modify the User Number value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string UserNumber = "UserNumber";

        /// <summary>
        /// Path value to modify the Capture Reference value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string CaptureReference = "CaptureReference";

        /// <summary>
        /// Path value to modify the Position X value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string PositionX = "PositionX";

        /// <summary>
        /// Path value to modify the Position Y value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string PositionY = "PositionY";

        /// <summary>
        /// Path value to modify the Position Z value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string PositionZ = "PositionZ";

        /// <summary>
        /// Path value to modify the Orientation X value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string OrientationX = "OrientationX";

        /// <summary>
        /// Path value to modify the Orientation Y value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string OrientationY = "OrientationY";

        /// <summary>
        /// Path value to modify the Orientation Z value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string OrientationZ = "OrientationZ";

        /// <summary>
        /// Path value to modify the linked Titan id value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string LinkedTitanId = "LinkedTitanId";

        /// <summary>
        /// Path value to modify the Red value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Red = "Red";

        /// <summary>
        /// Path value to modify the Green value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Green = "Green";

        /// <summary>
        /// Path value to modify the Blue value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Blue = "Blue";

        /// <summary>
        /// Path value to modify the Zoom value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Zoom = "Zoom";

        /// <summary>
        /// Path value to modify the Focus value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Focus = "Focus";

        /// <summary>
        /// Path value to modify the Horizontal Frost value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string HorizontalFrost = "HorizontalFrost";

        /// <summary>
        /// Path value to modify the Vertical Frost value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string VerticalFrost = "VerticalFrost";

        /// <summary>
        /// Path value to modify the Throws Light value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string ThrowsLight = "ThrowsLight";

        /// <summary>
        /// Path value to modify the Invert Pan value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string InvertPan = "InvertPan";

        /// <summary>
        /// Path value to modify the Invert Tilt value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string InvertTilt = "InvertTilt";

        /// <summary>
        /// Path value to modify the Width value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Width = "Width";

        /// <summary>
        /// Path value to modify the Height value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Height = "Height";

        /// <summary>
        /// Path value to modify the Depth value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Depth = "Depth";

        /// <summary>
        /// Path value to modify the Opacity value of an <see cref="PhysicalInformation"></see>.
        /// </summary>
        public const string Opacity = "Opacity";
    }
}
