using System;

namespace Weltezo.General.Utilities
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Floors a <paramref name="timeSpan"/> to a multiple of
        /// <paramref name="interval"/>.
        /// </summary>
        public static TimeSpan Floor(this TimeSpan timeSpan, TimeSpan interval, int factor = 1)
        {
            // factor widens the step: a 5 min interval with factor 3 rounds to multiples of 15
            // min. A zero product throws DivideByZeroException.
            var intervalFactor = interval.Ticks * factor;
            // The remainder keeps the sign of timeSpan, so negatives move toward zero: 7 min gives
            // 5 min, and -7 min gives -5 min.
            var ticks = timeSpan.Ticks - (timeSpan.Ticks % intervalFactor);
            return TimeSpan.FromTicks(ticks);
        }

        /// <summary>
        /// Ceils a <paramref name="timeSpan"/> to a multiple of
        /// <paramref name="interval"/>.
        /// </summary>
        public static TimeSpan Ceiling(this TimeSpan timeSpan, TimeSpan interval, int factor = 1)
        {
            var intervalFactor = interval.Ticks * factor;
            // 7 min with a 5 min interval gives 10 min.
            var remainder = timeSpan.Ticks % intervalFactor;
            var ticks = timeSpan.Ticks - remainder + (remainder > 0 ? intervalFactor : 0);
            return TimeSpan.FromTicks(ticks);
        }

        /// <summary>
        /// Multiply a <paramref name="timeSpan"/> by a <paramref name="factor"/>
        /// </summary>
        public static TimeSpan MultiplyBy(this TimeSpan timeSpan, long factor)
        {
            return TimeSpan.FromTicks(timeSpan.Ticks * factor);
        }

        /// <summary>
        /// Multiply a <paramref name="timeSpan"/> by a <paramref name="factor"/>
        /// </summary>
        public static TimeSpan MultiplyBy(this TimeSpan timeSpan, double factor)
        {
            // The double product is truncated toward zero to whole ticks.
            return TimeSpan.FromTicks((long)(timeSpan.Ticks * factor));
        }

        /// <summary>
        /// Divide a <paramref name="timeSpan"/> by a <paramref name="factor"/>
        /// </summary>
        public static TimeSpan DivideBy(this TimeSpan timeSpan, long factor)
        {
            // Integer division truncates toward zero, and a zero factor throws
            // DivideByZeroException.
            return TimeSpan.FromTicks(timeSpan.Ticks / factor);
        }

        /// <summary>
        /// Divide a <paramref name="timeSpan"/> by a <paramref name="factor"/>
        /// </summary>
        public static TimeSpan DivideBy(this TimeSpan timeSpan, double factor)
        {
            return TimeSpan.FromTicks((long)(timeSpan.Ticks / factor));
        }

        /// <summary>
        /// Whether the <paramref name="timeSpan"/> is a multiple of the the <paramref name="interval"/>.
        /// </summary>
        public static bool IsMultipleOf(this TimeSpan timeSpan, TimeSpan interval)
        {
            // A zero interval throws DivideByZeroException.
            return timeSpan.Ticks % interval.Ticks == 0;
        }
    }
}
