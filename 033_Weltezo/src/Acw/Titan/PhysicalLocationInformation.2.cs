/*
 * Abstract base for physical items with a place and a heading: three position values in metres and
 * three orientation angles in degrees. Each value is stored in a MenuProperty field tagged with
 * its id. PhysicalBoxInformation and PhysicalFixtureInformation derive from it, so both carry
 * these six values alongside their own. The fields are protected readonly, so subclasses can reach
 * the objects and set their Values but cannot swap in a different property. The accessors forward
 * get and set to each field's Value.
 */
using Weltezo.Menus;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// A base class for physical descriptions of moving lights, projectors and similar that includes position and orientation.
	/// </summary>
	public abstract class PhysicalLocationInformation : PhysicalInfo
	{
		/// <summary>
		/// The position and orientation ids are repeated in PhysicalInformationProperty, and both
		/// sets must keep the same strings.
		/// </summary>
		public const string PositionXPropertyId = "PositionX";
		public const string PositionYPropertyId = "PositionY";
		public const string PositionZPropertyId = "PositionZ";

		public const string OrientationXPropertyId = "OrientationX";
		public const string OrientationYPropertyId = "OrientationY";
		public const string OrientationZPropertyId = "OrientationZ";

		/// <summary>
		/// Position X starts at 0 with a menu range of -15 to 15. Unlike the box dimensions, it has
		/// no coerce callback.
		/// </summary>
		[MenuProperty(PositionXPropertyId, false)]
		protected readonly MenuProperty<double> positionXProperty = new MenuProperty<double>(0) 
		{ DisplayName="Position X", DisplayGroup="Position", WheelDisplayGroup="P", DisplayIndex = 0, MinValue=-15, MaxValue=15, FormatString="0.00 m" };

		/// <summary>
		/// Position Y ranges only from 0 to 15, while X and Z run from -15 to 15, so Y starts at
		/// the lower end of its range.
		/// </summary>
		[MenuProperty(PositionYPropertyId, false)]
		protected readonly MenuProperty<double> positionYProperty = new MenuProperty<double>(0) { DisplayName = "Position Y", DisplayGroup = "Position", WheelDisplayGroup = "P", DisplayIndex = 1, MinValue = 0, MaxValue = 15, FormatString="0.00 m" };

		[MenuProperty(PositionZPropertyId, false)]
		protected readonly MenuProperty<double> positionZProperty = new MenuProperty<double>(0) { DisplayName = "Position Z", DisplayGroup = "Position", WheelDisplayGroup = "P", DisplayIndex = 2, MinValue = -15, MaxValue = 15, FormatString="0.00 m" };

		/// <summary>
		/// The orientations use CoercedDoubleProperty with a second argument of true, which the
		/// position fields do not. They range from 0 to 360, and "0°" shows 90.4 as "90°".
		/// </summary>
		[MenuProperty(OrientationXPropertyId, false)]
		protected readonly MenuProperty<double> orientationXProperty = new CoercedDoubleProperty(0, true) 
			{ DisplayName="Orientation X", DisplayGroup="Position", WheelDisplayGroup="P", DisplayIndex = 3, MinValue=0, MaxValue=360, FormatString="0°" };

		[MenuProperty(OrientationYPropertyId, false)]
		protected readonly MenuProperty<double> orientationYProperty = new CoercedDoubleProperty(0, true) { DisplayName = "Orientation Y", DisplayGroup = "Position", WheelDisplayGroup = "P", DisplayIndex = 4, MinValue = 0, MaxValue = 360, FormatString="0°" };

		/// <summary>
		/// Orientation Z takes index 5, the last of the six Position entries: positions hold
		/// indices 0 to 2 and orientations 3 to 5.
		/// </summary>
		[MenuProperty(OrientationZPropertyId, false)]
		protected readonly MenuProperty<double> orientationZProperty = new CoercedDoubleProperty( 0, true ) 
			{ DisplayName="Orientation Z", DisplayGroup="Position", WheelDisplayGroup="P", DisplayIndex = 5, MinValue=0, MaxValue=360, FormatString="0°" };


		/// <summary>
		/// Each accessor pair exposes the property object and its Value, both backed by the same
		/// readonly field.
		/// </summary>
		public MenuProperty<double> PositionXProperty { get { return positionXProperty; } }
		public double PositionX { get { return positionXProperty.Value; } set { positionXProperty.Value = value; } }

		public MenuProperty<double> PositionYProperty { get { return positionYProperty; } }
		public double PositionY { get { return positionYProperty.Value; } set { positionYProperty.Value = value; } }

		public MenuProperty<double> PositionZProperty { get { return positionZProperty; } }
		public double PositionZ { get { return positionZProperty.Value; } set { positionZProperty.Value = value; } }


		public MenuProperty<double> OrientationXProperty { get { return orientationXProperty; } }
		public double OrientationX { get { return orientationXProperty.Value; } set { orientationXProperty.Value = value; } }

		public MenuProperty<double> OrientationYProperty { get { return orientationYProperty; } }
		public double OrientationY { get { return orientationYProperty.Value; } set { orientationYProperty.Value = value; } }

		public MenuProperty<double> OrientationZProperty { get { return orientationZProperty; } }
		public double OrientationZ { get { return orientationZProperty.Value; } set { orientationZProperty.Value = value; } }
	}
}
