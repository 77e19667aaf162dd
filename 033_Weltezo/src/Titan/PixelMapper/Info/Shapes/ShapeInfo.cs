using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info.Direction;

namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// A shape with its running settings (the property ids are those of ShapeProperties): speed,
    /// size, phase, spread over the fixtures, direction, cycles, and the properties tagged into
    /// the programmer. A shape may hold other shapes as layers.
    /// </summary>
    public class ShapeInfo : ShapeInfoWithFixtures
    {
        public const string ItemTypeId = "Shape";

        /// <summary>
        /// The menu key is MasterSpeed although the property is called Speed; the key is the name
        /// the menu uses.
        /// </summary>
        [MenuProperty("MasterSpeed")]
        protected readonly MenuProperty<float> speed = new MenuProperty<float>(60f) { Persist = true };

        [MenuProperty("Size")]
        protected readonly MenuProperty<float> size = new MenuProperty<float>(1f) { Persist = true };

        [MenuProperty("Phase")]
        protected readonly MenuProperty<float> phase = new MenuProperty<float>(0f) { Persist = true };

        [MenuProperty("PhaseOffset")]
        protected readonly MenuProperty<float> phaseOffset = new MenuProperty<float>(0f) { Persist = true };

        /// <summary>
        /// The number of fixture positions the shape is spread over; at most the fixture count
        /// (see SetSpreadMaxValue).
        /// </summary>
        [MenuProperty("Spread")]
        protected readonly MenuProperty<int> spread = new MenuProperty<int>(1) { Persist = true, MinValue = 1, MaxValue = int.MaxValue };

        [MenuProperty("FixtureOverlap")]
        protected readonly MenuProperty<double> fixtureOverlap = new MenuProperty<double>(0.0) { Persist = true };

        [MenuProperty("IsReversed")]
        protected readonly MenuProperty<bool> isReversed = new MenuProperty<bool>(false) { Persist = true };

        [MenuProperty("BeatsPerCycle")]
        protected readonly MenuProperty<AcwBeatCount> beatsPerCycle = new MenuProperty<AcwBeatCount>(AcwBeatCount.OneToOne) { Persist = true };

        [MenuProperty("Cycles")]
        protected readonly MenuProperty<double> cycles = new MenuProperty<double>(0.0) { Persist = true };

        [MenuProperty("PhaseMaster")]
        protected readonly MenuProperty<int> phaseMaster = new MenuProperty<int>(-1) { Persist = true };

        [MenuProperty("TaggedProperties")]
        protected readonly MenuProperty<AcwShapeTaggedProperty> taggedProperties = new MenuProperty<AcwShapeTaggedProperty>(AcwShapeTaggedProperty.None) { Persist = true };

        /// <summary>
        /// This is a list so it can be registered as a child collection. The Direction setter keeps
        /// it to at most one entry.
        /// </summary>
        private readonly List<DirectionInfo> direction = new List<DirectionInfo>();

        public ShapeInfo()
        {
            // Field initialisers run before this body, so Layers and direction are not null when
            // they are registered.
            RegisterChildren("layers", Layers);
            RegisterChildren("direction", direction);
        }

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public IList<ShapeInfo> Layers { get; } = new List<ShapeInfo>();

        /// <summary>
        /// The direction the shape runs over its fixtures; null when it has none.
        /// </summary>
        public DirectionInfo Direction
        {
            // Only the first entry counts as the direction.
            get { return direction.Count > 0 ? direction[0] : null; }
            set
            {
                // The list is cleared first so that a set replaces the direction rather than
                // adding one.
                direction.Clear();
                if (value != null)
                {
                    AddChild(direction, value);
                }
                else
                {
                    // Setting null only clears the list, so the change is raised here by hand.
                    RaiseElementChanged();
                }
            }
        }

        public MenuProperty<float> SpeedProperty => speed;
        public float Speed
        {
            get => speed.Value;
            set => speed.Value = value;
        }

        public float Size
        {
            get => size.Value;
            set => size.Value = value;
        }

        public MenuProperty<float> PhaseProperty => phase;
        public float Phase
        {
            get => phase.Value;
            set => phase.Value = value;
        }

        public MenuProperty<float> PhaseOffsetProperty => phaseOffset;
        public float PhaseOffset
        {
            get => phaseOffset.Value;
            set => phaseOffset.Value = value;
        }

        public MenuProperty<int> SpreadProperty => spread;
        public int Spread
        {
            get => spread.Value;
            set => spread.Value = value;
        }

        /// <summary>
        /// Limits the spread to the given number of fixture positions.
        /// </summary>
        public void SetSpreadMaxValue(int maxValue)
        {
            // Pass the fixture count: with 12 fixtures the spread stays within 1 to 12, the
            // minimum being 1.
            spread.MaxValue = maxValue;
        }

        public MenuProperty<double> FixtureOverlapProperty => fixtureOverlap;
        public double FixtureOverlap
        {
            get => fixtureOverlap.Value;
            set => fixtureOverlap.Value = value;
        }

        public bool IsReversed
        {
            get => isReversed.Value;
            set => isReversed.Value = value;
        }

        public AcwBeatCount BeatsPerCycle
        {
            get => beatsPerCycle.Value;
            set => beatsPerCycle.Value = value;
        }

        public double Cycles
        {
            get => cycles.Value;
            set => cycles.Value = value;
        }

        public int PhaseMaster
        {
            get => phaseMaster.Value;
            set => phaseMaster.Value = value;
        }

        /// <summary>
        /// The properties tagged into the programmer; a change changes how the properties behave.
        /// </summary>
        public AcwShapeTaggedProperty TaggedProperties
        {
            get => taggedProperties.Value;
            set
            {
                // Only a real change is written and reported, so setting the same value raises
                // nothing.
                if (taggedProperties.Value != value)
                {
                    taggedProperties.Value = value;
                    // This is raised after the new value is stored, so handlers read the new
                    // value.
                    RaisePropertyBehaviourChanged();
                }
            }
        }
    }
}
