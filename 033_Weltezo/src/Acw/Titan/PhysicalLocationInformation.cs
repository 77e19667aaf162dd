using Weltezo.Menus;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Represents a type that has position and orientation information.
    /// </summary>
    public abstract class PhysicalLocationInformation : PhysicalInfo
    {
        /// <summary>
        /// Menu path to physical position X.
        /// </summary>
        public const string PositionXPropertyId = "PositionX";

        /// <summary>
        /// Represents physical position X.
        /// </summary>
        [MenuProperty(PositionXPropertyId, false, default(MenuAPIVisibility))]
        protected readonly MenuProperty<double> positionXProperty = new MenuProperty<double>(0)
                                                        {
                                                            MinValue = -15,
                                                            MaxValue = 15,
                                                            DisplayName = "Position X",
                                                            DisplayGroup = "Position",
                                                            WheelDisplayGroup = "P",
                                                            DisplayIndex = 0,
                                                            FormatString = "0.00 m",
                                                        };

        /// <summary>
        /// Menu path to physical position Y.
        /// </summary>
        public const string PositionYPropertyId = "PositionY";

        /// <summary>
        /// Represents physical position Y.
        /// </summary>
        [MenuProperty(PositionYPropertyId, false, default(MenuAPIVisibility))]
        protected readonly MenuProperty<double> positionYProperty = new MenuProperty<double>(0)
                                                            {
                                                                MinValue = 0,
                                                                MaxValue = 15,
                                                                DisplayName = "Position Y",
                                                                DisplayGroup = "Position",
                                                                WheelDisplayGroup = "P",
                                                                DisplayIndex = 1,
                                                                FormatString = "0.00 m",
                                                            };

        /// <summary>
        /// Menu path to physical position Z.
        /// </summary>
        public const string PositionZPropertyId = "PositionZ";

        /// <summary>
        /// Represents physical position Z.
        /// </summary>
        [MenuProperty(PositionZPropertyId, false, default(MenuAPIVisibility))]
        protected readonly MenuProperty<double> positionZProperty = new MenuProperty<double>(0)
                                                            {
                                                                MinValue = -15,
                                                                MaxValue = 15,
                                                                DisplayName = "Position Z",
                                                                DisplayGroup = "Position",
                                                                WheelDisplayGroup = "P",
                                                                DisplayIndex = 2,
                                                                FormatString = "0.00 m",
                                                            };

        /// <summary>
        /// Menu path to physical orientation X.
        /// </summary>
        public const string OrientationXPropertyId = "OrientationX";

        /// <summary>
        /// Represents physical orientation X.
        /// </summary>
        [MenuProperty(OrientationXPropertyId, false, default(MenuAPIVisibility))]
        protected readonly MenuProperty<double> orientationXProperty = new CoercedDoubleProperty(0, true)
                                                              {
                                                                  MinValue = 0,
                                                                  MaxValue = 360,
                                                                  DisplayName = "Orientation X",
                                                                  DisplayGroup = "Orientation",
                                                                  DisplayIndex = 0,
                                                                  FormatString = "0°",
                                                              };

        /// <summary>
        /// Menu path to physical orientation Y.
        /// </summary>
        public const string OrientationYPropertyId = "OrientationY";

        /// <summary>
        /// Represents physical orientation Y.
        /// </summary>
        [MenuProperty(OrientationYPropertyId, false, default(MenuAPIVisibility))]
        protected readonly MenuProperty<double> orientationYProperty = new CoercedDoubleProperty(0, true)
                                                              {
                                                                  MinValue = 0,
                                                                  MaxValue = 360,
                                                                  DisplayName = "Orientation Y",
                                                                  DisplayGroup = "Orientation",
                                                                  DisplayIndex = 1,
                                                                  FormatString = "0°",
                                                              };

        /// <summary>
        /// Menu path to physical orientation Z.
        /// </summary>
        public const string OrientationZPropertyId = "OrientationZ";

        /// <summary>
        /// Represents physical orientation Z.
        /// </summary>
        [MenuProperty(OrientationZPropertyId, false, default(MenuAPIVisibility))]
        protected readonly MenuProperty<double> orientationZProperty = new CoercedDoubleProperty(0, true)
                                                              {
                                                                  MinValue = 0,
                                                                  MaxValue = 360,
                                                                  DisplayName = "Orientation Z",
                                                                  DisplayGroup = "Orientation",
                                                                  DisplayIndex = 2,
                                                                  FormatString = "0°",
                                                              };
        /// <summary>
        /// Creates a new <see cref="PhysicalLocationInformation" /> object.
        /// </summary>
        public PhysicalLocationInformation()
        {
        }

        /// <summary>
        /// Creates a new <see cref="PhysicalLocationInformation" /> object copying information from a different object.
        /// </summary>
        public PhysicalLocationInformation(PhysicalFixtureInformation source) : base(source)
        {
            // The base constructor runs before these assignments, so whatever it copies is already
            // set. Each value is written through the public setter, so it goes through the same
            // menu property an edit from a menu would use, rather than into a raw field.
            this.PositionX = source.PositionX;
            this.PositionY = source.PositionY;
            this.PositionZ = source.PositionZ;

            // Orientation is copied independently of position, so the order of the two groups does
            // not matter. The orientation properties are CoercedDoubleProperty instances declared
            // with a 0 to 360 degree range, and any coercion that type applies also happens here.
            this.OrientationX = source.OrientationX;
            this.OrientationY = source.OrientationY;
            this.OrientationZ = source.OrientationZ;
        }

        #region Properties

        /// <summary>
        /// Gets the position X property.
        /// </summary>
        public MenuProperty<double> PositionXProperty
        {
            // Returns the live menu property object, not a snapshot of its value. Changing its
            // value changes this instance. The declared range for X is -15 to 15, shown with two
            // decimals in metres, so 1.5 displays as "1.50 m".
            get { return this.positionXProperty; }
        }

        /// <summary>
        /// Gets or sets the physical position X.
        /// </summary>
        public double PositionX
        {
            // Reads and writes go through the backing menu property, so code and menus always
            // share a single value. A new instance starts at 0.
            get { return this.positionXProperty.Value; }
            set { this.positionXProperty.Value = value; }
        }

        /// <summary>
        /// Gets the position Y property.
        /// </summary>
        public MenuProperty<double> PositionYProperty
        {
            // The declared range for Y is 0 to 15, unlike X and Z, which also allow values down to
            // -15.
            get { return this.positionYProperty; }
        }

        /// <summary>
        /// Gets or sets the physical position Y.
        /// </summary>
        public double PositionY
        {
            // A negative Y lies outside the declared range of the Y property.
            get { return this.positionYProperty.Value; }
            set { this.positionYProperty.Value = value; }
        }

        /// <summary>
        /// Gets the position Z property.
        /// </summary>
        public MenuProperty<double> PositionZProperty
        {
            // The declared range for Z is -15 to 15 metres, the same as for X.
            get { return this.positionZProperty; }
        }

        /// <summary>
        /// Gets or sets the physical position Z.
        /// </summary>
        public double PositionZ
        {
            get { return this.positionZProperty.Value; }
            set { this.positionZProperty.Value = value; }
        }

        /// <summary>
        /// Gets the orientation X property.
        /// </summary>
        public MenuProperty<double> OrientationXProperty
        {
            // Orientation properties use the "0°" format, which rounds for display only, so 90.4
            // shows as "90°" while the stored value keeps its fraction.
            get { return this.orientationXProperty; }
        }

        /// <summary>
        /// Gets or sets the physical orientation X.
        /// </summary>
        public double OrientationX
        {
            // The declared range is 0 to 360 degrees and a new instance starts at 0.
            get { return this.orientationXProperty.Value; }
            set { this.orientationXProperty.Value = value; }
        }

        /// <summary>
        /// Gets the orientation Y property.
        /// </summary>
        public MenuProperty<double> OrientationYProperty
        {
            get { return this.orientationYProperty; }
        }

        /// <summary>
        /// Gets or sets the physical orientation Y.
        /// </summary>
        public double OrientationY
        {
            get { return this.orientationYProperty.Value; }
            set { this.orientationYProperty.Value = value; }
        }

        /// <summary>
        /// Gets the orientation Z property.
        /// </summary>
        public MenuProperty<double> OrientationZProperty
        {
            get { return this.orientationZProperty; }
        }

        /// <summary>
        /// Gets or sets the physical orientation Z.
        /// </summary>
        public double OrientationZ
        {
            get { return this.orientationZProperty.Value; }
            set { this.orientationZProperty.Value = value; }
        }

        #endregion
    }
}
