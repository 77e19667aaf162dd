using System;

namespace Weltezo.General.Utilities.Numerics
{
    /// <summary>
    /// A 4x4 transform of doubles for row vectors (see <see cref="Vector3_D.Transform"/>), so
    /// <c>a * b</c> applies a first, then b.
    /// </summary>
    public class Matrix4x4_D
    {
        private readonly double[,] m = new double[4, 4];

        private Matrix4x4_D()
        {
        }

        internal double this[int row, int column] => m[row, column];

        /// <summary>
        /// The identity with the rotation by radians in the plane of axes a and b.
        /// </summary>
        private static Matrix4x4_D CreateRotation(int a, int b, double radians)
        {
            var result = new Matrix4x4_D();
            for (int i = 0; i < 4; i++)
            {
                result.m[i, i] = 1.0;
            }
            double cos = Math.Cos(radians), sin = Math.Sin(radians);
            result.m[a, a] = cos;
            result.m[a, b] = sin;
            result.m[b, a] = -sin;
            result.m[b, b] = cos;
            return result;
        }

        public static Matrix4x4_D CreateRotationX(double radians) => CreateRotation(1, 2, radians);

        public static Matrix4x4_D CreateRotationZ(double radians) => CreateRotation(0, 1, radians);

        public static Matrix4x4_D operator *(Matrix4x4_D a, Matrix4x4_D b)
        {
            var result = new Matrix4x4_D();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        result.m[row, column] += a.m[row, k] * b.m[k, column];
                    }
                }
            }
            return result;
        }
    }
}
