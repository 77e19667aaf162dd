/*
 * Describes a light fixture as a physical item. On top of the inherited position and orientation,
 * it holds a linked integer id, a colour, beam values for zoom, focus and two frosts, and three
 * yes/no switches. As in the box class, every value lives in a MenuProperty field labelled by a
 * string-id constant, and the public accessors forward to that field's Value. The display settings
 * sort the fields into the Colour and Beam groups, except the linked id, which has no group.
 */
namespace Weltezo.Acw.Titan
{
	using Weltezo.Menus;

	/// <summary>
	/// Defines a physical fixture which has attributes of position and orientation (things like x,y,z, pan, tilt). 
	/// </summary>
	public class PhysicalFixtureInformation : PhysicalLocationInformation
	{
		/// <summary>
		/// TypeId returns this constant, so a fixture reports "PhysicalFixture" where a box reports
		/// "PhysicalBox". Both share the inherited position and orientation fields.
		/// </summary>
		public const string ItemTypeId = "PhysicalFixture";
		public override string TypeId { get { return ItemTypeId; } }

		/// <summary>
		/// The Red, Green and Blue ids are the same strings as in PhysicalBoxInformation, so
		/// PhysicalInformationProperty needs only one constant per channel for both classes.
		/// </summary>
		public const string LinkedTitanIdPropertyId = "LinkedTitanId";
		public const string RedPropertyId = "Red";
		public const string GreenPropertyId = "Green";
		public const string BluePropertyId = "Blue";
		public const string ZoomPropertyId = "Zoom";
		public const string FocusPropertyId = "Focus";

		public const string HorizontalFrostPropertyId = "HorizontalFrost";
		public const string VerticalFrostPropertyId = "VerticalFrost";
        public const string ThrowsLightPropertyId = "ThrowsLight";
        public const string InvertPanPropertyId = "InvertPan";
        public const string InvertTiltPropertyId = "InvertTilt";

		/// <summary>
		/// The linked id starts at 0 and, unlike the other fields, sets no display name, group,
		/// range or format. Its only setting is Visible, set to VisibilityMode.Expert.
		/// </summary>
		[MenuProperty(LinkedTitanIdPropertyId, false)]
		protected readonly MenuProperty<int> linkedTitanIdProperty = new MenuProperty<int>(0) { Visible=VisibilityMode.Expert };

		/// <summary>
		/// Fixture colour channels start at 1 rather than the box's 0.5. The "0.0%" format keeps
		/// one decimal, so 1 displays as "100.0%" and 0.125 as "12.5%".
		/// </summary>
		[MenuProperty(RedPropertyId, false)]
		protected readonly MenuProperty<double> redProperty = new CoercedDoubleProperty(1) 
			{ DisplayName=RedPropertyId, DisplayGroup="Colour", WheelDisplayGroup="C", DisplayIndex = 0, MinValue=0, MaxValue=1, FormatString="0.0%"  };

		[MenuProperty(GreenPropertyId, false)]
		protected readonly MenuProperty<double> greenProperty = new CoercedDoubleProperty(1) 
			{ DisplayName=GreenPropertyId, DisplayGroup="Colour", WheelDisplayGroup="C", DisplayIndex = 1, MinValue=0, MaxValue=1, FormatString="0.0%"  };

		[MenuProperty(BluePropertyId, false)]
		protected readonly MenuProperty<double> blueProperty = new CoercedDoubleProperty(1) 
			{ DisplayName=BluePropertyId, DisplayGroup="Colour", WheelDisplayGroup="C", DisplayIndex = 2, MinValue=0, MaxValue=1, FormatString="0.0%"  };

		/// <summary>
		/// Zoom is the only double beam value outside 0 to 1. It starts at 10 with a range up to
		/// 180, shown through "0°" as "10°".
		/// </summary>
		[MenuProperty(ZoomPropertyId, false)]
		protected readonly MenuProperty<double> zoomProperty = new CoercedDoubleProperty(10) 
			{ DisplayName=ZoomPropertyId, DisplayGroup="Beam", WheelDisplayGroup="B", DisplayIndex = 0, MinValue=0, MaxValue=180, FormatString="0°" };

		/// <summary>
		/// Focus starts at 0, and the "0%" format displays 0.35 as "35%".
		/// </summary>
		[MenuProperty(FocusPropertyId, false)]
		protected readonly MenuProperty<double> focusProperty = new CoercedDoubleProperty(0) 
			{ DisplayName=FocusPropertyId, DisplayGroup="Beam", WheelDisplayGroup="B", DisplayIndex = 1, MinValue=0, MaxValue=1, FormatString="0%" };

		/// <summary>
		/// Both frosts keep DisplayGroup "Beam" but take wheel group "E", with their own indices 0
		/// and 1. Their display names contain a space, unlike the id constants.
		/// </summary>
		[MenuProperty(HorizontalFrostPropertyId, false)]
		protected readonly MenuProperty<double> horizontalFrostProperty = new CoercedDoubleProperty(0)
			{ DisplayName="Horizontal Frost", DisplayGroup="Beam", WheelDisplayGroup="E", DisplayIndex = 0, MinValue=0, MaxValue=1, FormatString="0%" };

		[MenuProperty(VerticalFrostPropertyId, false)]
		protected readonly MenuProperty<double> verticalFrostProperty = new CoercedDoubleProperty(0)
			{ DisplayName="Vertical Frost", DisplayGroup="Beam", WheelDisplayGroup="E", DisplayIndex = 1, MinValue=0, MaxValue=1, FormatString="0%" };

        /// <summary>
        /// The three switches follow zoom and focus in wheel group "B" at indices 2 to 4.
        /// ThrowsLight starts true, and both invert switches start false.
        /// </summary>
        [MenuProperty(ThrowsLightPropertyId,false)]
        protected readonly MenuProperty<bool> throwsLightProperty = new MenuProperty<bool>( true ) { DisplayName = "Throws Light", DisplayGroup = "Beam", WheelDisplayGroup = "B", DisplayIndex = 2, FormatString="{0:Yes;No}" };

        [MenuProperty(InvertPanPropertyId, false)]
        protected readonly MenuProperty<bool> invertPanProperty = new MenuProperty<bool>( false ) { DisplayName = "Invert Pan", DisplayGroup = "Beam", WheelDisplayGroup = "B", DisplayIndex = 3, FormatString="{0:Yes;No}" };

        [MenuProperty(InvertTiltPropertyId, false)]
        protected readonly MenuProperty<bool> invertTiltProperty = new MenuProperty<bool>( false ) { DisplayName = "Invert Tilt", DisplayGroup = "Beam", WheelDisplayGroup = "B", DisplayIndex = 4, FormatString="{0:Yes;No}" };

		/// <summary>
		/// The linked id accessor forwards to an int property, so it takes whole numbers only,
		/// unlike the double values below.
		/// </summary>
		public MenuProperty<int> LinkedTitanIdProperty { get { return linkedTitanIdProperty; } }
		public int LinkedTitanId { get { return linkedTitanIdProperty.Value; } set { linkedTitanIdProperty.Value = value; } }

		public MenuProperty<double> RedProperty { get { return redProperty; } }
		public double Red { get { return redProperty.Value; } set { redProperty.Value = value; } }

		public MenuProperty<double> GreenProperty { get { return greenProperty; } }
		public double Green { get { return greenProperty.Value; } set { greenProperty.Value = value; } }

		public MenuProperty<double> BlueProperty { get { return blueProperty; } }
		public double Blue { get { return blueProperty.Value; } set { blueProperty.Value = value; } }

		public MenuProperty<double> ZoomProperty { get { return zoomProperty; } }
		/// <summary>
		/// The Zoom, Focus and both frost accessors go through the public property getters instead
		/// of the fields. Both return the same object, so the result is identical.
		/// </summary>
		public double Zoom { get { return ZoomProperty.Value; } set { ZoomProperty.Value = value; } }

		public MenuProperty<double> FocusProperty { get { return focusProperty; } }
		public double Focus { get { return FocusProperty.Value; } set { FocusProperty.Value = value; } }


		public MenuProperty<double> HorizontalFrostProperty { get { return horizontalFrostProperty; } }
		public double HorizontalFrost { get { return HorizontalFrostProperty.Value; } set { HorizontalFrostProperty.Value = value; } }

		public MenuProperty<double> VerticalFrostProperty { get { return verticalFrostProperty; } }
		public double VerticalFrost { get { return VerticalFrostProperty.Value; } set { VerticalFrostProperty.Value = value; } }
        
        /// <summary>
        /// The switch accessors read and write bool Values directly, with no coercion set on their
        /// properties.
        /// </summary>
        public MenuProperty<bool> ThrowsLightProperty { get { return throwsLightProperty; } }
        public bool ThrowsLight { get { return throwsLightProperty.Value; } set { throwsLightProperty.Value = value; } }

        public MenuProperty<bool> InvertPanProperty { get { return invertPanProperty; } }
        public bool InvertPan { get { return invertPanProperty.Value; } set { invertPanProperty.Value = value; } }

        public MenuProperty<bool> InvertTiltProperty { get { return invertTiltProperty; } }
        public bool InvertTilt { get { return invertTiltProperty.Value; } set { invertTiltProperty.Value = value; } }
	}
}
