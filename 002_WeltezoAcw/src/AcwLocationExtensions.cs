/*
 * Extension methods that return changed copies of a location and leave the input untouched. Copy
 * carries over every value and flag before the change is applied.
 */
using System;

namespace Weltezo.Acw
{
    public static class AcwLocationExtensions
    {
        public static T TranslatePosition<T>(this T location, float angle)
            where T : IAcwLocation<T>, new()
        {
            double x1 = location.XPosition;
            double y1 = location.YPosition;
            // The angle is taken as radians and the point turns about the origin: rotating (1, 0)
            // by about 1.5708 gives roughly (0, 1).
            double angleInRadians = angle;

            double xDash = (x1 * Math.Cos(angleInRadians)) - (y1 * Math.Sin(angleInRadians));
            double yDash = (x1 * Math.Sin(angleInRadians)) + (y1 * Math.Cos(angleInRadians));

            var result = new T();
            result.Copy(location);
            result.XPosition = (float)xDash;
            result.YPosition = (float)yDash;

            return result;
        }

		public static T Normalize<T>(this T location, int width, int height)
			where T : AcwLocation, IAcwLocation<T>, new()
		{
			var result = new T();
			result.Copy(location);
            result.Normalize(width, height);

			return result;
		}
    }
}
