/*
 * Holds capture component helpers: one turns a result code into an exception, and two convert
 * between a camera position with a focus point and pan/tilt angles in degrees, with y as the
 * vertical axis.
 */
using System.Runtime.CompilerServices;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    public static class ComponentExtension
    {
        public static void CheckResult(this Capture.Component.CCResult result, [CallerMemberName] string methodName = "")
        {
            Capture.Component.ThrowExceptionForCCResult(result);
        }

        /// <summary>
        /// Pan is measured in the x-z plane from +z toward +x, and tilt is measured up from
        /// horizontal.
        /// </summary>
        public static void CameraPositionAndFocusToPanAndTilt(Capture.Component.CCCoordinate position, Capture.Component.CCCoordinate focus, out double pan, out double tilt)
        {
            // Directly above or below the focus, pan is undefined, so it is fixed at 0 and tilt at
            // ±90; coincident points give 0 and 0.
            if (position.x == focus.x && position.z == focus.z && position.y > focus.y)
            {
                pan = 0.0;
                tilt = 90.0;
                return;
            }
            else if (position.x == focus.x && position.z == focus.z && position.y < focus.y)
            {
                pan = 0.0;
                tilt = -90.0;
                return;
            }
            else if (position.x == focus.x && position.y == focus.y && position.z == focus.z)
            {
                pan = 0.0;
                tilt = 0.0;
                return;
            }

            double deltaX = position.z - focus.z;
            double deltaY = position.x - focus.x;
            double deltaZ = position.y - focus.y;

            double rotationYaw = System.Math.Atan2(deltaY, deltaX);

            // Rotating by -yaw puts the horizontal offset onto one axis, making newX the
            // horizontal distance: for position (3,4,4) and focus at the origin, yaw≈36.87°,
            // newX=4·0.8+3·0.6=5 and tilt=atan2(4,5)≈38.66°.
            double newX = deltaX * System.Math.Cos(-rotationYaw) - deltaY * System.Math.Sin(-rotationYaw);

            pan = rotationYaw * 180 / System.Math.PI;
            tilt = System.Math.Atan2(deltaZ, newX) * 180 / System.Math.PI;

        }

        /// <summary>
        /// Inverse of the conversion above: pan 36.87°, tilt 38.66° and distance √41 from the
        /// origin give (3,4,4) again.
        /// </summary>
        public static void CameraFocusPanTiltAndDistanceToPosition(Capture.Component.CCCoordinate focus, double pan, double tilt, double distance, out Capture.Component.CCCoordinate position)
        {
            double heightOffsetFromFocus = distance * System.Math.Sin((tilt * System.Math.PI) / 180);
            double positionOffsetFromFocus = distance * System.Math.Cos((tilt * System.Math.PI) / 180);

            position.x = focus.x + (float)(positionOffsetFromFocus * System.Math.Sin((pan * System.Math.PI) / 180));
            position.y = focus.y + (float)heightOffsetFromFocus;
            position.z = focus.z + (float)(positionOffsetFromFocus * System.Math.Cos((pan * System.Math.PI) / 180));
        }
    }
}
