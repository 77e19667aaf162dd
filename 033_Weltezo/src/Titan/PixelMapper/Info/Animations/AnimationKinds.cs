/*
 * Declares the settings of timed pixel-mapper animations as persisted menu properties: each
 * setting is a MenuProperty field with a default and Persist set, wrapped by a public property
 * that reads and writes its Value. TimedAnimationInfo gives every kind Speed and SpeedRandom, and
 * ElementPropertyAnimationInfo adds the Start-to-End fade settings shared by spin, zoom and
 * opacity. Each concrete kind reports its own ItemTypeId string through TypeId. The fields are
 * protected so that a subclass can change an inherited default, as SpinAnimationInfo does in its
 * constructor.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// An animation that runs on its own clock: Speed is its rate against the effect's cycles,
    /// SpeedRandom (0 to 1) how far each element's rate may stray from it.
    /// </summary>
    public abstract class TimedAnimationInfo : AnimationInfo
    {
        /// <summary>
        /// Default 1.0, so unless changed an animation runs at the same rate as the effect's
        /// cycles.
        /// </summary>
        [MenuProperty("Speed")]
        protected readonly MenuProperty<double> speed = new MenuProperty<double>(1.0) { Persist = true };

        /// <summary>
        /// The default 0 lets no element's rate stray from Speed, so every element runs at one
        /// rate.
        /// </summary>
        [MenuProperty("SpeedRandom")]
        protected readonly MenuProperty<double> speedRandom = new MenuProperty<double>(0) { Persist = true };

        /// <summary>
        /// Each wrapper property here only forwards to the Value of its attributed field, so a
        /// value set in code and one set through the menu property live in the same object.
        /// </summary>
        public double Speed
        {
            get => speed.Value;
            set => speed.Value = value;
        }

        public double SpeedRandom
        {
            get => speedRandom.Value;
            set => speedRandom.Value = value;
        }
    }

    /// <summary>
    /// Makes a new element SpawnRate times a cycle (SpawnRandom varies the gap), for SpawnCycles
    /// cycles (0: for ever).
    /// </summary>
    public class GeneratorAnimationInfo : TimedAnimationInfo
    {
        /// <summary>
        /// Returned by TypeId; each concrete kind in this file has its own such string naming the
        /// kind.
        /// </summary>
        public const string ItemTypeId = "Generator";

        /// <summary>
        /// Elements made per cycle; the default 1.0 makes one new element each cycle.
        /// </summary>
        [MenuProperty("SpawnRate")]
        protected readonly MenuProperty<double> spawnRate = new MenuProperty<double>(1.0) { Persist = true };

        /// <summary>
        /// The default 0 keeps the gap between new elements even.
        /// </summary>
        [MenuProperty("SpawnRandom")]
        protected readonly MenuProperty<double> spawnRandom = new MenuProperty<double>(0) { Persist = true };

        /// <summary>
        /// Held as a double; the default 0 means the generator keeps making elements for ever.
        /// </summary>
        [MenuProperty("SpawnCycles")]
        protected readonly MenuProperty<double> spawnCycles = new MenuProperty<double>(0) { Persist = true };

        /// <summary>
        /// Starts as Disabled and is persisted like the other settings.
        /// </summary>
        [MenuProperty("FillBehaviour")]
        protected readonly MenuProperty<EffectFillBehaviour> fillBehaviour = new MenuProperty<EffectFillBehaviour>(EffectFillBehaviour.Disabled) { Persist = true };

        [MenuProperty("RunCycles")]
        protected readonly MenuProperty<double> runCycles = new MenuProperty<double>(0) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public double SpawnRate
        {
            get => spawnRate.Value;
            set => spawnRate.Value = value;
        }

        public double SpawnRandom
        {
            get => spawnRandom.Value;
            set => spawnRandom.Value = value;
        }

        public double SpawnCycles
        {
            get => spawnCycles.Value;
            set => spawnCycles.Value = value;
        }

        public EffectFillBehaviour FillBehaviour
        {
            get => fillBehaviour.Value;
            set => fillBehaviour.Value = value;
        }

        public double RunCycles
        {
            get => runCycles.Value;
            set => runCycles.Value = value;
        }
    }

    /// <summary>
    /// Moves the element in a straight line at Angle degrees (0 up, 90 right), each element
    /// turned by up to AngleRandom times 180 degrees.
    /// </summary>
    public class LinearMovementAnimationInfo : TimedAnimationInfo
    {
        public const string ItemTypeId = "LinearMovementAnimation";

        /// <summary>
        /// The default 90 moves elements right, since 0 is up; DisplacementAnimationInfo declares
        /// its own angle field defaulting to 0 (up), as neither class derives from the other, so
        /// the two defaults do not affect each other.
        /// </summary>
        [MenuProperty("Angle")]
        protected readonly MenuProperty<double> angle = new MenuProperty<double>(90) { Persist = true };

        /// <summary>
        /// Scaled by 180 degrees per element: 0.5 lets an element turn up to 90 degrees either side
        /// of Angle, and the default 0 turns none.
        /// </summary>
        [MenuProperty("AngleRandom")]
        protected readonly MenuProperty<double> angleRandom = new MenuProperty<double>(0) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public double Angle
        {
            get => angle.Value;
            set => angle.Value = value;
        }

        public double AngleRandom
        {
            get => angleRandom.Value;
            set => angleRandom.Value = value;
        }
    }

    /// <summary>
    /// Takes a property of the element from Start to End over the InFade share of each cycle and
    /// back over the OutFade share.
    /// </summary>
    public abstract class ElementPropertyAnimationInfo : TimedAnimationInfo
    {
        [MenuProperty("InFade")]
        protected readonly MenuProperty<double> inFade = new MenuProperty<double>(1.0) { Persist = true };

        /// <summary>
        /// InFade and OutFade both default to 1.0; SpinAnimationInfo changes OutFade to 0, so a
        /// spin does not turn back.
        /// </summary>
        [MenuProperty("OutFade")]
        protected readonly MenuProperty<double> outFade = new MenuProperty<double>(1.0) { Persist = true };

        /// <summary>
        /// Start 0 and End 1 are the shared defaults; ZoomAnimationInfo and OpacityAnimationInfo
        /// keep them, while SpinAnimationInfo widens End to 360.
        /// </summary>
        [MenuProperty("Start")]
        protected readonly MenuProperty<double> start = new MenuProperty<double>(0) { Persist = true };

        [MenuProperty("End")]
        protected readonly MenuProperty<double> end = new MenuProperty<double>(1.0) { Persist = true };

        public double InFade
        {
            get => inFade.Value;
            set => inFade.Value = value;
        }

        public double OutFade
        {
            get => outFade.Value;
            set => outFade.Value = value;
        }

        public double Start
        {
            get => start.Value;
            set => start.Value = value;
        }

        public double End
        {
            get => end.Value;
            set => end.Value = value;
        }
    }

    /// <summary>
    /// Turns the element by Start to End degrees; by default a whole turn each cycle.
    /// </summary>
    public class SpinAnimationInfo : ElementPropertyAnimationInfo
    {
        public const string ItemTypeId = "SpinAnimation";

        /// <summary>
        /// The base classes' field initializers run before this body, so outFade and end first hold
        /// 1.0; the defaults are changed here and Reset is called only afterwards, so it acts on
        /// the new defaults 0 and 360, giving one whole turn per cycle.
        /// </summary>
        public SpinAnimationInfo()
        {
            outFade.DefaultValue = 0;
            end.DefaultValue = 360;
            outFade.Reset();
            end.Reset();
        }

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// Changes no inherited default: Start 0, End 1, InFade and OutFade 1.0.
    /// </summary>
    public class ZoomAnimationInfo : ElementPropertyAnimationInfo
    {
        public const string ItemTypeId = "ZoomAnimation";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// Like ZoomAnimationInfo, it keeps every inherited default.
    /// </summary>
    public class OpacityAnimationInfo : ElementPropertyAnimationInfo
    {
        public const string ItemTypeId = "OpacityAnimation";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// Moves the element Distance away at Angle degrees (0 up); DistanceRandom and AngleRandom
    /// vary both per element.
    /// </summary>
    public class DisplacementAnimationInfo : TimedAnimationInfo
    {
        public const string ItemTypeId = "Displacement";

        /// <summary>
        /// Default 0.25; with DistanceRandom at its default 0 every element moves the same
        /// distance.
        /// </summary>
        [MenuProperty("Distance")]
        protected readonly MenuProperty<double> distance = new MenuProperty<double>(0.25) { Persist = true };

        [MenuProperty("DistanceRandom")]
        protected readonly MenuProperty<double> distanceRandom = new MenuProperty<double>(0) { Persist = true };

        /// <summary>
        /// Separate from LinearMovementAnimationInfo's angle; here the default 0 points up.
        /// </summary>
        [MenuProperty("Angle")]
        protected readonly MenuProperty<double> angle = new MenuProperty<double>(0) { Persist = true };

        [MenuProperty("AngleRandom")]
        protected readonly MenuProperty<double> angleRandom = new MenuProperty<double>(0) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public double Distance
        {
            get => distance.Value;
            set => distance.Value = value;
        }

        public double DistanceRandom
        {
            get => distanceRandom.Value;
            set => distanceRandom.Value = value;
        }

        public double Angle
        {
            get => angle.Value;
            set => angle.Value = value;
        }

        public double AngleRandom
        {
            get => angleRandom.Value;
            set => angleRandom.Value = value;
        }
    }

    /// <summary>
    /// Snaps the element's centre onto a grid of Columns by Rows cells.
    /// </summary>
    public class GridFitAnimationInfo : TimedAnimationInfo
    {
        public const string ItemTypeId = "GridFit";

        /// <summary>
        /// Cell counts held as doubles; the defaults give an 8 by 8 grid of 64 cells.
        /// </summary>
        [MenuProperty("Columns")]
        protected readonly MenuProperty<double> columns = new MenuProperty<double>(8) { Persist = true };

        [MenuProperty("Rows")]
        protected readonly MenuProperty<double> rows = new MenuProperty<double>(8) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public double Columns
        {
            get => columns.Value;
            set => columns.Value = value;
        }

        public double Rows
        {
            get => rows.Value;
            set => rows.Value = value;
        }
    }
}
