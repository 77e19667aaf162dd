using System;
using System.Runtime.Serialization;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// Phaser wheel adjustments defined for specific interaction modes.
    /// </summary>
    [DataContract]
    public struct LevelAdjust
    {
        /// <summary>
        /// The adjustment type.
        /// </summary>
        /// <remarks>
        /// Determines what type of adjustment (directly set a value, increase/decrease a value, decrease until what was set) to perform on the value.
        /// </remarks>
        [DataMember]
        public AdjustmentType Adjustment { get; set; }

        /// <summary>
        /// The last recorded level on the incoming feed.
        /// </summary>
        /// <remarks>
        /// Used on adjustments applied to precalculated/cached values.  Establishes a level on the incoming value to contrast the current value against.
        /// </remarks>
        [DataMember]
        public float LastLevel { get; set; }

        [DataMember]
        public float Level { get; set; }

        [DataMember]
        public bool ScaleLevel { get; set; }

        /// <summary>
        /// Empty and Zero have public setters, so the shared defaults can be replaced at runtime.
        /// Full is readonly.
        /// </summary>
        private static LevelAdjust empty = new LevelAdjust() { Adjustment = AdjustmentType.None };
        private static LevelAdjust zero = new LevelAdjust() { Adjustment = AdjustmentType.Absolute};
        private static readonly LevelAdjust full = new LevelAdjust() { Adjustment = AdjustmentType.Absolute, Level = 1 };

        public static LevelAdjust Absolute(float level)
        {
            return Absolute(level, false);
        }



        /// <summary>
        /// Inclusive range test with a 1e-5 tolerance, in either limit order. Example: current 0.5,
        /// limits 0.7 and 0.3, gives true; current 0.8 gives false.
        /// </summary>
        public static bool IsMatched(float currentLevel, float limitA, float limitB)
        {
            var current = currentLevel + 1e-5f;
            var origional = currentLevel - 1e-5f;
            return (limitA <= current && origional <= limitB) || (limitB <= current && origional <= limitA);
        }

        /// <summary>
        /// Returns a Absolute equivilent of the adjustment.
        /// </summary>
        /// <exception cref="InvalidOperationException">Unhandled adjustment sent, cannot resolve report Absolute equivilent.</exception>
        /// <returns></returns>
        public LevelAdjust AsAbsolute()
        {
            switch (Adjustment)
            {
                case AdjustmentType.Absolute:
                    return this;
                case AdjustmentType.LevelMatch:
                    // LevelMatch becomes an absolute set at its target Level. MatchFirst and Delta
                    // throw.
                    return Absolute(Level, ScaleLevel);
                default:
                    throw new InvalidOperationException($"Cannot get LevelAdjust:{Adjustment} as Absolute");
            }
        }

        /// <summary>
        /// For Delta this overwrites Level with the clamped result. Because the struct is mutable,
        /// this only affects the copy the call is made on. Example: Level 0.3 with current 0.9
        /// becomes 1.
        /// </summary>
        public bool IsMatched(float currentLevel)
        {
            // If delta, the the incoming value is the amount to rise/fall.
            if (Adjustment == AdjustmentType.Delta)
            {
                Level = Math.Min(Math.Max(currentLevel + Level, 0), 1);
            }
            else if (Adjustment == AdjustmentType.LevelMatch)
            {
                //If matching to one position, but we happen to land on the position, we will need to always progress to be able to get past that new baseline position.

                if (LastLevel != -1)
                {
                    return IsMatched(currentLevel, LastLevel, Level);
                }
            }

            // Absolute, MatchFirst and None always match immediately.
            return true;
        }

        /// <summary>
        /// Returns a LevelAdjust in Absolute mode.
        /// </summary>
        /// <param name="level">The fixed level to set.</param>
        /// <param name="scaleLevel">True to scale this level, otherwise false.</param>
        /// <returns></returns>
        public static LevelAdjust Absolute(float level, bool scaleLevel)
        {
            return new LevelAdjust() { Adjustment = AdjustmentType.Absolute, Level = level, ScaleLevel = scaleLevel };
        }

        /// <summary>
        /// Returns a LevelAdjust in match mode.
        /// </summary>
        /// <param name="lastLevel">The last recorded level or Nil if not specified</param>
        /// <param name="newLevel">The new level that a trigger should be matched to.</param>
        /// <returns></returns>
        public static LevelAdjust LevelMatch(float? lastLevel, float newLevel)
        {
            // A null lastLevel yields MatchFirst with LastLevel 0. A value yields LevelMatch.
            // Scaling is always on.
            return new LevelAdjust() { Adjustment = lastLevel != null ? AdjustmentType.LevelMatch : AdjustmentType.MatchFirst, LastLevel = lastLevel != null ? (float)lastLevel : 0.0f, Level = newLevel, ScaleLevel = true };
        }

        /// <summary>
        /// Returns a LevelAdjust in delta mode (how much to increase/decrease by).
        /// </summary>
        /// <param name="delta">Value to adjust by.</param>
        /// <param name="scaleLevel">True to scale this level, otherwise false.</param>
        /// <returns></returns>
        public static LevelAdjust Delta(float delta, bool scaleLevel)
        {
            return new LevelAdjust() { Adjustment = AdjustmentType.Delta, Level = delta, ScaleLevel = scaleLevel };
        }


        public static LevelAdjust Empty { get { return empty; } set { empty = value; } }
        public static LevelAdjust Zero { get { return zero; } set { zero = value; } }
        public static LevelAdjust Full { get { return full; } }
    }
}
