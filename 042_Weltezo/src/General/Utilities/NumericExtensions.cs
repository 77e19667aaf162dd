/*
 * Small numeric helpers for angles and ranges: degree/radian conversion, wrapping angles into [0,
 * 360), converting radians to a compass-style bearing, a near-zero test for floats, and
 * single-step rollover and clamping.
 */
using System;
using System.Linq;

namespace Weltezo.General.Utilities
{
    public static class NumericExtensions
    {
        /// <summary>
        /// True when the value is within ten times the float machine epsilon of zero.
        /// </summary>
        public static bool IsZero(this float value)
        {
            return Math.Abs(value) < 10 * 1.1920929E-07f;
        }

        public static double DegreesToRadians(this double degrees)
        {
            return (Math.PI / 180d) * degrees;
        }

        public static float DegreesToRadians(this float degrees)
        {
            return (float)(Math.PI / 180d) * degrees;
        }

        public static double RadiansToDegrees(this double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        public static double RadiansToDegreesAbsolute(this double angle)
        {
            if (angle < 0)
            {
                // Brings a negative angle into the positive turn first: -π/2 becomes 3π/2.
                angle = (Math.PI * 2) + angle;
            }
            // Turns an angle measured counter-clockwise from the x axis into one measured
            // clockwise from the y axis. 0 rad gives 450, wrapped to 90; π/2 gives 0; π gives 270.
            double degrees = 450 - (180.0 / Math.PI) * angle;
            if (degrees >= 360.0)
                degrees -= 360.0;
            return degrees;
        }

        public static float RadiansToDegrees(this float angle)
        {
            return angle * (float)(180.0 / Math.PI);
        }

        public static float NormaliseDegreeAngle(this float angle)
        {
            // C# % keeps the sign of the dividend, so -30 stays -30 here and becomes 330 below,
            // while 725 gives 5.
            float normalisedAngle = angle % 360.0f;
            if (normalisedAngle < 0.0f)
            {
                normalisedAngle = 360.0f + normalisedAngle;
            }
            return normalisedAngle;
        }

        public static double NormaliseDegreeAngle(this double angle)
        {
            double normalisedAngle = angle % 360.0;
            if (normalisedAngle < 0.0)
            {
                normalisedAngle = 360.0 + normalisedAngle;
            }
            return normalisedAngle;
        }

        public static double Rollover(this double value, double maxValue, double minValue = 0)
        {
            // Wraps only once: with maxValue 360, 370 gives 10 but 730 gives 370.
            if (value >= maxValue)
            {
                return value - maxValue;
            }
            else if (value < minValue)
            {
                // Below the minimum, the shortfall is taken from maxValue: -10 with the defaults
                // gives 350.
                return maxValue + (value - minValue);
            }
            else
            {
                return value;
            }
        }

        public static double Clamp(this double value, double maxValue, double minValue = 0)
        {
            // minValue is applied last, so it wins when it exceeds maxValue.
            return Math.Max(Math.Min(value, maxValue), minValue);
        }
    }
}
