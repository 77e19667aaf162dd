using System;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Turns wheel ticks into an increment for values the console works out itself (the engine
    /// accelerates fixture wheels on its side).
    /// </summary>
    public static class WheelAccelerationHelper
    {
        /// <summary>
        /// Gets the increment for a wheel move: a full turn of the wheel moves one range, and with
        /// acceleration on, quicker turns move further, the more so the higher the sensitivity.
        /// </summary>
        /// <param name="value">The wheel ticks moved.</param>
        /// <param name="timeDelta">The seconds since the last wheel callback.</param>
        /// <param name="fast">The Shift mode, which makes the acceleration stronger.</param>
        /// <param name="range">The amount a full turn moves.</param>
        /// <param name="options">The console's acceleration settings.</param>
        public static double AccelerateWheelIncrement(float value, double timeDelta, bool fast, double range, AcwAccelerationOptions options)
        {
            bool useAcceleration;
            double wheelTicks, var_c, r_min;
            WheelController.GetWheelSettings(timeDelta, fast, out useAcceleration, out wheelTicks, out var_c, out r_min);

            double increment = value * range / wheelTicks;
            if (!useAcceleration || options == null || !options.Enabled || timeDelta <= 0 || var_c <= 0)
            {
                return increment;
            }
            // var_c is the ticks a steady turn gives in timeDelta; moving more than that speeds the
            // step up, to at most r_min times.
            double factor = 1 + options.Sensitivity * Math.Max(0, Math.Abs(value) / var_c - 1);
            return increment * Math.Min(factor, Math.Max(1, r_min));
        }
    }
}
