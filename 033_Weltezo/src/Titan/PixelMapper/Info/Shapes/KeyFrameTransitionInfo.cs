using System;
using System.IO;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// How a key-frame shape moves into a key frame. Stored in the show database as the blob
    /// Write gives and Read takes back.
    /// </summary>
    public abstract class KeyFrameTransitionInfo : EffectInfoBase
    {
        public void Write(BinaryWriter writer)
        {
            WriteBlob(writer);
        }

        public static KeyFrameTransitionInfo Read(BinaryReader reader)
        {
            return (KeyFrameTransitionInfo)ReadBlob(reader);
        }
    }

    /// <summary>
    /// A straight move from the previous key frame.
    /// </summary>
    public class LinearKeyFrameTransitionInfo : KeyFrameTransitionInfo
    {
        public const string ItemTypeId = "LinearTransition";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// A move from the previous key frame along a curve set by its parameters: the level holds at
    /// Floor, ramps in a straight line over TransitionWidth centred on TransitionMidPoint, then
    /// holds at Ceiling (all fractions, 0 to 1).
    /// </summary>
    public class ParametricLinearKeyFrameTransitionInfo : KeyFrameTransitionInfo
    {
        public const string ItemTypeId = "ParametricLinearTransition";

        [MenuProperty("Floor")]
        protected readonly MenuProperty<double> floor = new MenuProperty<double>(0) { Persist = true };

        [MenuProperty("Ceiling")]
        protected readonly MenuProperty<double> ceiling = new MenuProperty<double>(1) { Persist = true };

        [MenuProperty("TransitionMidPoint")]
        protected readonly MenuProperty<double> transitionMidPoint = new MenuProperty<double>(0.5) { Persist = true };

        [MenuProperty("TransitionWidth")]
        protected readonly MenuProperty<double> transitionWidth = new MenuProperty<double>(1) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public double Floor
        {
            get => floor.Value;
            set => floor.Value = value;
        }

        public double Ceiling
        {
            get => ceiling.Value;
            set => ceiling.Value = value;
        }

        public double TransitionMidPoint
        {
            get => transitionMidPoint.Value;
            set => transitionMidPoint.Value = value;
        }

        public double TransitionWidth
        {
            get => transitionWidth.Value;
            set => transitionWidth.Value = value;
        }
    }

    /// <summary>
    /// A move that follows a curve bounded by the two key frames (ease, ease both, bounce): the
    /// curve runs from Start to End (fractions of the move, 0 to 1) and the level is held before
    /// and after it.
    /// </summary>
    public abstract class BoundedKeyFrameTransitionInfo : KeyFrameTransitionInfo
    {
        [MenuProperty("Start")]
        protected readonly MenuProperty<double> start = new MenuProperty<double>(0) { Persist = true };

        [MenuProperty("End")]
        protected readonly MenuProperty<double> end = new MenuProperty<double>(1) { Persist = true };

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

        /// <summary>
        /// The level (0 to 1) at a position along the curve (0 to 1).
        /// </summary>
        public abstract double GetFunctionValue(double position);
    }

    public class EaseKeyFrameTransitionInfo : BoundedKeyFrameTransitionInfo
    {
        public const string ItemTypeId = "EaseTransition";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        /// <summary>Starts slowly and speeds up.</summary>
        public override double GetFunctionValue(double position)
        {
            return position * position;
        }
    }

    public class EaseBothKeyFrameTransitionInfo : BoundedKeyFrameTransitionInfo
    {
        public const string ItemTypeId = "EaseBothTransition";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        /// <summary>Starts and ends slowly.</summary>
        public override double GetFunctionValue(double position)
        {
            return position * position * (3 - 2 * position);
        }
    }

    public class BounceTransitionInfo : BoundedKeyFrameTransitionInfo
    {
        public const string ItemTypeId = "BounceTransition";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        /// <summary>
        /// Reaches the end and bounces back off it three times, each bounce lower (a quarter of the
        /// height, then a sixteenth, then a sixty-fourth).
        /// </summary>
        public override double GetFunctionValue(double position)
        {
            const double k = 7.5625;
            if (position < 1 / 2.75)
                return k * position * position;
            if (position < 2 / 2.75)
                return k * Math.Pow(position - 1.5 / 2.75, 2) + 0.75;
            if (position < 2.5 / 2.75)
                return k * Math.Pow(position - 2.25 / 2.75, 2) + 0.9375;
            return k * Math.Pow(position - 2.625 / 2.75, 2) + 0.984375;
        }
    }
}
