using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// A <see cref="double"/> property that gets coerced into a value within the <see cref="MenuProperty{T}.MinValue"/>-to-<see cref="MenuProperty{T}.MaxValue"/> range.
    /// </summary>
    public class CoercedDoubleProperty : MenuProperty<double>
    {

        /// <summary>
        /// Clamps the value between MinValue and MaxValue, or folds it back into that span when
        /// wrapping is enabled.
        /// </summary>
        private bool wrapValue;

        /// <summary>
        /// Initializes a CoercedDoubleProperty with a <see cref="double"/> value
        /// </summary>
        /// <param name="defaultValue">The default value</param>
        public CoercedDoubleProperty(double defaultValue)
            : this(defaultValue, false)
        {

        }

        /// <summary>
        /// Initializes a CoercedDoubleProperty with a <see cref="double"/> value
        /// </summary>
        /// <param name="defaultValue">The default value</param>
        /// <param name="wrapValue">Determines whether the value wraps once it reaches its maximum or minimum values</param>
        public CoercedDoubleProperty(double defaultValue, bool wrapValue)
            : base(defaultValue)
        {
            CoerceCallback = Coerce;
            WrapValue = wrapValue;
        }

        /// <summary>
        /// Determines whether the value wraps once it reaches its maximum or minimum values
        /// </summary>
        public bool WrapValue
        {
            get
            {
                return wrapValue;
            }
            set
            {
                wrapValue = value;
            }
        }

        /// <summary>
        /// Coerces the value
        /// </summary>
        /// <param name="value">The double value to coerce</param>
        /// <returns>The coerced value</returns>
        private double Coerce(double value)
        {
            if (this.WrapValue)
            {
                // Wrapping needs a span greater than zero; otherwise the loops below would never
                // move the value and could not finish.
                if (MinValue >= MaxValue)
                    throw new ArgumentException("The Minimun Value of this property is higher or the same than the maximum.");

                // For example, with the range 0 to 360 a value of 370 becomes 10 and a value of
                // -30 becomes 330.
                double diff = (MaxValue - MinValue);

                while (value > MaxValue)
                {
                    value -= diff;
                }

                while (value < MinValue)
                {
                    value += diff;
                }

                // MaxValue and MinValue map to each other's ends only through this final clamp; a
                // value exactly at MaxValue is kept as it is.
                return Math.Max(MinValue, Math.Min(MaxValue, value));

            }

            return Math.Max(MinValue, Math.Min(MaxValue, value));
        }


    }
}
