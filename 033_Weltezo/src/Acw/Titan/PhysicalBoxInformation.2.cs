/*
 * Describes a box-shaped physical item. It inherits position and orientation from
 * PhysicalLocationInformation and adds width, height and depth in metres, plus red, green, blue
 * and opacity values. Each value lives in a MenuProperty field tagged with a MenuProperty
 * attribute whose id is one of the string constants. The display settings on each field place it
 * in the Information or Colour group. The plain double properties read and write the Value of
 * those same fields, so the field object is the single store whether callers use the accessor or
 * the exposed MenuProperty.
 */
using System;
using System.Linq;

namespace Weltezo.Acw.Titan
{
	using Weltezo.Menus;

	/// <summary>
	/// Defines a physical box object
	/// </summary>
	public class PhysicalBoxInformation : PhysicalLocationInformation
	{
		/// <summary>
		/// TypeId returns this constant, so each box reports "PhysicalBox" as its TypeId.
		/// </summary>
		public const string ItemTypeId = "PhysicalBox";
		public override string TypeId { get { return ItemTypeId; } }

		/// <summary>
		/// These ids feed the MenuProperty attributes and DisplayNames below. The same strings
		/// appear in PhysicalInformationProperty, so a rename here has to be matched there.
		/// </summary>
		public const string WidthPropertyId = "Width";
		public const string HeightPropertyId = "Height";
		public const string DepthPropertyId = "Depth";
		public const string RedPropertyId = "Red";
		public const string GreenPropertyId = "Green";
		public const string BluePropertyId = "Blue";
		public const string OpacityPropertyId = "Opacity";

		/// <summary>
		/// Width starts at 2.4 with a menu range of 0 to 30. The coerce callback only lifts
		/// negatives to zero, so -1.2 becomes 0, while 35 is left unchanged by the callback itself.
		/// The "0.00 m" format shows 2.4 as "2.40 m".
		/// </summary>
		[MenuProperty(WidthPropertyId,false)]
		protected readonly MenuProperty<double> widthProperty = new MenuProperty<double>(2.4) 
			{ DisplayName=WidthPropertyId, DisplayGroup="Information", WheelDisplayGroup="I", DisplayIndex = 0, MinValue=0, MaxValue=30, FormatString="0.00 m", CoerceCallback = v => Math.Max(0, v) };

		[MenuProperty(HeightPropertyId, false)]
		protected readonly MenuProperty<double> heightProperty = new MenuProperty<double>(0.5) { DisplayName = HeightPropertyId, DisplayGroup = "Information", WheelDisplayGroup = "I", DisplayIndex = 1, MinValue = 0, MaxValue = 30, FormatString = "0.00 m", CoerceCallback = v => Math.Max(0, v) };

		/// <summary>
		/// Depth uses the same coercion as width and height, but its menu maximum is 25 rather than
		/// 30.
		/// </summary>
		[MenuProperty(DepthPropertyId, false)]
		protected readonly MenuProperty<double> depthProperty = new MenuProperty<double>(2.4) 
			{ DisplayName=DepthPropertyId, DisplayGroup="Information", WheelDisplayGroup="I", DisplayIndex = 2, MinValue=0, MaxValue=25, FormatString="0.00 m", CoerceCallback = v => Math.Max(0, v) };

		/// <summary>
		/// The colour values use CoercedDoubleProperty instead of a callback. With the "0%" format,
		/// which multiplies by 100, the starting value 0.5 displays as "50%".
		/// </summary>
		[MenuProperty(RedPropertyId, false)]
		protected readonly MenuProperty<double> redProperty = new CoercedDoubleProperty(0.5) 
			{ DisplayName=RedPropertyId, DisplayGroup="Colour", WheelDisplayGroup="C", DisplayIndex = 0, MinValue=0, MaxValue=1, FormatString="0%" };

		[MenuProperty(GreenPropertyId, false)]
		protected readonly MenuProperty<double> greenProperty = new CoercedDoubleProperty(0.5)
		{ DisplayName=GreenPropertyId, DisplayGroup="Colour", WheelDisplayGroup="C", DisplayIndex = 1, MinValue=0, MaxValue=1, FormatString="0%" };

		[MenuProperty(BluePropertyId, false)]
		protected readonly MenuProperty<double> blueProperty = new CoercedDoubleProperty(0.5)
		{ DisplayName=BluePropertyId, DisplayGroup="Colour", WheelDisplayGroup="C", DisplayIndex = 2, MinValue=0, MaxValue=1, FormatString="0%" };

		/// <summary>
		/// Opacity starts at 1, shown as "100%", while the three colour channels start at 0.5.
		/// </summary>
		[MenuProperty(OpacityPropertyId, false)]
		protected readonly MenuProperty<double> opacityProperty = new CoercedDoubleProperty(1)
		{ DisplayName=OpacityPropertyId, DisplayGroup="Colour", WheelDisplayGroup="C", DisplayIndex = 3, MinValue=0, MaxValue=1, FormatString="0%" };


		/// <summary>
		/// Each pair exposes the MenuProperty object itself and a double that forwards get and set
		/// to that object's Value.
		/// </summary>
		public MenuProperty<double> WidthProperty { get { return widthProperty; } }
		public double Width { get { return widthProperty.Value; } set { widthProperty.Value = value; } }

		public MenuProperty<double> HeightProperty { get { return heightProperty; } }
		public double Height { get { return heightProperty.Value; } set { heightProperty.Value = value; } }

		public MenuProperty<double> DepthProperty { get { return depthProperty; } }
		public double Depth { get { return depthProperty.Value; } set { depthProperty.Value = value; } }


		public MenuProperty<double> RedProperty { get { return redProperty; } }
		public double Red { get { return redProperty.Value; } set { redProperty.Value = value; } }

		public MenuProperty<double> GreenProperty { get { return greenProperty; } }
		public double Green { get { return greenProperty.Value; } set { greenProperty.Value = value; } }

		public MenuProperty<double> BlueProperty { get { return blueProperty; } }
		public double Blue { get { return blueProperty.Value; } set { blueProperty.Value = value; } }

		public MenuProperty<double> OpacityProperty { get { return opacityProperty; } }
		public double Opacity { get { return opacityProperty.Value; } set { opacityProperty.Value = value; } }
	}
}
