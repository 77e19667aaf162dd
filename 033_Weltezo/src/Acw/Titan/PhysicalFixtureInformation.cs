/*
 * Describes a physical fixture as a set of menu properties for colour, beam shape, light output
 * and pan and tilt inversion. Each value lives in a protected MenuProperty field. The field
 * carries the MenuProperty attribute with its string id, and display metadata groups it for menus.
 * Every value is exposed twice: once as the property object, and once as a typed property that
 * reads and writes that object's Value. TypeId ties every instance to one fixed item type id.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;


namespace Weltezo.Acw.Titan
{
    public class PhysicalFixtureInformation : PhysicalLocationInformation
    {
        /// <summary>
        /// Returned by TypeId, so every instance reports this same item type id whatever its
        /// property values are.
        /// </summary>
        public const string ItemTypeId = "PhysicalFixture";

        public const string LinkedTitanIdPropertyId = "LinkedTitanId";
        /// <summary>
        /// Starts at 0 and, unlike the other fields in this class, carries no display name, group
        /// or index, only the ConnectedOnly visibility mode.
        /// </summary>
        [MenuProperty(LinkedTitanIdPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<int> linkedTitanIdProperty = new MenuProperty<int>(0) { Visible = VisibilityMode.ConnectedOnly };

        public const string RedPropertyId = "Red";
        /// <summary>
        /// The three colour channels share one pattern: a CoercedDoubleProperty with default 1.0
        /// and range 0 to 1, shown in group Colour at indices 0, 1 and 2. The .NET format "0.0%"
        /// multiplies by 100, so 0.25 shows as 25.0%.
        /// </summary>
        [MenuProperty(RedPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<double> redProperty = new CoercedDoubleProperty(1.0) { MinValue = 0, MaxValue = 1, DisplayName = RedPropertyId, DisplayGroup = "Colour", WheelDisplayGroup = "C", DisplayIndex = 0, FormatString = "0.0%" };

        public const string GreenPropertyId = "Green";
        [MenuProperty(GreenPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<double> greenProperty = new CoercedDoubleProperty(1.0) { MinValue = 0, MaxValue = 1, DisplayName = GreenPropertyId, DisplayGroup = "Colour", WheelDisplayGroup = "C", DisplayIndex = 1, FormatString = "0.0%" };

        public const string BluePropertyId = "Blue";
        [MenuProperty(BluePropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<double> blueProperty = new CoercedDoubleProperty(1.0) { MinValue = 0, MaxValue = 1, DisplayName = BluePropertyId, DisplayGroup = "Colour", WheelDisplayGroup = "C", DisplayIndex = 2, FormatString = "0.0%" };

        public const string ZoomPropertyId = "Zoom";
        /// <summary>
        /// Zoom uses its own scale, default 10 with range 0 to 180. The format "0°" prints the
        /// rounded number followed by a degree sign, so 10 shows as 10°. It sits first in the Beam
        /// group.
        /// </summary>
        [MenuProperty(ZoomPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<double> zoomProperty = new CoercedDoubleProperty(10) { MinValue = 0, MaxValue = 180, DisplayName = ZoomPropertyId, DisplayGroup = "Beam", WheelDisplayGroup = "B", DisplayIndex = 0, FormatString = "0°" };

        public const string FocusPropertyId = "Focus";
        /// <summary>
        /// Focus defaults to 0 on a 0 to 1 range. "0%" rounds to a whole percent, so 0.456 is
        /// multiplied to 45.6 and shows as 46%.
        /// </summary>
        [MenuProperty(FocusPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<double> focusProperty = new CoercedDoubleProperty(0) { MinValue = 0, MaxValue = 1, DisplayName = FocusPropertyId, DisplayGroup = "Beam", WheelDisplayGroup = "B", DisplayIndex = 1, FormatString = "0%" };

        public const string HorizontalFrostPropertyId = "HorizontalFrost";
        /// <summary>
        /// Both frost values default to 0 on a 0 to 1 range. They share the Beam display group with
        /// zoom and focus, but use wheel group E instead of B, with their own indices 0 and 1.
        /// </summary>
        [MenuProperty(HorizontalFrostPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<double> horizontalFrostProperty = new CoercedDoubleProperty(0) { MinValue = 0, MaxValue = 1, DisplayName = "Horizontal Frost", DisplayGroup = "Beam", WheelDisplayGroup = "E", DisplayIndex = 0, FormatString = "0%" };

        public const string VerticalFrostPropertyId = "VerticalFrost";
        [MenuProperty(VerticalFrostPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<double> verticalFrostProperty = new CoercedDoubleProperty(0) { MinValue = 0, MaxValue = 1, DisplayName = "Vertical Frost", DisplayGroup = "Beam", WheelDisplayGroup = "E", DisplayIndex = 1, FormatString = "0%" };

        public const string ThrowsLightPropertyId = "ThrowsLight";
        /// <summary>
        /// ThrowsLight is the only flag that starts true. Together with the two inversion flags it
        /// continues the Beam indices at 2, 3 and 4, after zoom at 0 and focus at 1.
        /// </summary>
        [MenuProperty(ThrowsLightPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<bool> throwsLightProperty = new MenuProperty<bool>(true) { DisplayName = "Throws Light", DisplayGroup = "Beam", WheelDisplayGroup = "B", DisplayIndex = 2, FormatString = "{0:Yes;No}" };

        public const string InvertPanPropertyId = "InvertPan";
        [MenuProperty(InvertPanPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<bool> invertPanProperty = new MenuProperty<bool>(false) { DisplayName = "Invert Pan", DisplayGroup = "Beam", WheelDisplayGroup = "B", DisplayIndex = 3, FormatString = "{0:Yes;No}" };

        public const string InvertTiltPropertyId = "InvertTilt";
        [MenuProperty(InvertTiltPropertyId, false, MenuAPIVisibility.None)]
        protected readonly MenuProperty<bool> invertTiltProperty = new MenuProperty<bool>(false) { DisplayName = "Invert Tilt", DisplayGroup = "Beam", WheelDisplayGroup = "B", DisplayIndex = 4, FormatString = "{0:Yes;No}" };


        /// <summary>
        /// Adds nothing beyond the field initialisers and the base constructor.
        /// </summary>
        public PhysicalFixtureInformation() { }

        /// <summary>
        /// Hands the source to the PhysicalLocationInformation constructor and adds no steps of its
        /// own.
        /// </summary>
        public PhysicalFixtureInformation(PhysicalFixtureInformation source) : base(source) { }

        public override string TypeId => ItemTypeId;

        /// <summary>
        /// Each setting below is exposed as its MenuProperty object, for callers that need the
        /// property itself. It is also exposed as a typed property whose getter and setter go
        /// straight through that object's Value.
        /// </summary>
        public MenuProperty<int> LinkedTitanIdProperty => linkedTitanIdProperty;
        public int LinkedTitanId
        {
            get => linkedTitanIdProperty.Value;
            set => linkedTitanIdProperty.Value = value;
        }

        public MenuProperty<double> RedProperty => redProperty;
        public double Red
        {
            get => redProperty.Value;
            set => redProperty.Value = value;
        }

        public MenuProperty<double> GreenProperty => greenProperty;
        public double Green
        {
            get => greenProperty.Value;
            set => greenProperty.Value = value;
        }

        public MenuProperty<double> BlueProperty => blueProperty;
        public double Blue
        {
            get => blueProperty.Value;
            set => blueProperty.Value = value;
        }

        public MenuProperty<double> ZoomProperty => zoomProperty;
        public double Zoom
        {
            // Reads through ZoomProperty rather than the field; that accessor returns the same
            // object, so the result is identical.
            get => ZoomProperty.Value;
            set => ZoomProperty.Value = value;
        }

        public MenuProperty<double> FocusProperty => focusProperty;
        public double Focus
        {
            get => FocusProperty.Value;
            set => FocusProperty.Value = value;
        }

        public MenuProperty<double> HorizontalFrostProperty => horizontalFrostProperty;
        public double HorizontalFrost
        {
            get => HorizontalFrostProperty.Value;
            set => HorizontalFrostProperty.Value = value;
        }

        public MenuProperty<double> VerticalFrostProperty => verticalFrostProperty;
        public double VerticalFrost
        {
            get => VerticalFrostProperty.Value;
            set => VerticalFrostProperty.Value = value;
        }

        public MenuProperty<bool> ThrowsLightProperty => throwsLightProperty;
        public bool ThrowsLight
        {
            get => throwsLightProperty.Value;
            set => throwsLightProperty.Value = value;
        }

        public MenuProperty<bool> InvertPanProperty => invertPanProperty;
        public bool InvertPan
        {
            get => invertPanProperty.Value;
            set => invertPanProperty.Value = value;
        }

        public MenuProperty<bool> InvertTiltProperty => invertTiltProperty;
        public bool InvertTilt
        {
            get => invertTiltProperty.Value;
            set => invertTiltProperty.Value = value;
        }
    }
}
