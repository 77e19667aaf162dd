/*
 * Holds three doubles as a mutable value type. It offers a dot product and a row-vector transform
 * through a Matrix4x4_D that adds the matrix's fourth row as a translation. Equality compares the
 * components exactly, and the hash folds the three component hashes.
 */
using System;
using Weltezo.General.Utilities.Numerics.Hashing;

namespace Weltezo.General.Utilities.Numerics
{
    /// <summary>
    /// A vector of three doubles (colour triples and the colour model's hue/saturation axes).
    /// </summary>
    public struct Vector3_D : IEquatable<Vector3_D>
    {
        /// <summary>
        /// The fields are public and writable. Because this is a struct, changing a copy, such as
        /// one returned by a property, leaves the original unchanged.
        /// </summary>
        public double X;
        public double Y;
        public double Z;

        public Vector3_D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3_D UnitZ => new Vector3_D(0.0, 0.0, 1.0);

        public static double Dot(Vector3_D a, Vector3_D b)
        {
            // For example, (1, 2, 3) dot (4, 5, 6) is 4 + 10 + 18 = 32.
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>
        /// Transforms the point as a row vector: position times matrix, translation row included.
        /// </summary>
        public static Vector3_D Transform(Vector3_D position, Matrix4x4_D matrix)
        {
            // The matrix's fourth column is never read, so no perspective divide happens. With an
            // identity matrix whose fourth row is (10, 20, 30), the point (1, 2, 3) becomes (11,
            // 22, 33).
            return new Vector3_D(
                position.X * matrix[0, 0] + position.Y * matrix[1, 0] + position.Z * matrix[2, 0] + matrix[3, 0],
                position.X * matrix[0, 1] + position.Y * matrix[1, 1] + position.Z * matrix[2, 1] + matrix[3, 1],
                position.X * matrix[0, 2] + position.Y * matrix[1, 2] + position.Z * matrix[2, 2] + matrix[3, 2]);
        }

        public bool Equals(Vector3_D other)
        {
            // The comparison is exact, not DoubleUtil.AreClose, so values that differ by rounding
            // count as different. A vector with a NaN component never equals itself.
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3_D other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Folds X with Y first, then Z, over the same three fields that Equals compares.
            return HashHelpers.Combine(HashHelpers.Combine(X.GetHashCode(), Y.GetHashCode()), Z.GetHashCode());
        }

        public override string ToString()
        {
            // string.Format without a provider uses the current culture, so a culture with a
            // decimal comma prints 1.5 as "1,5".
            return string.Format("<{0}, {1}, {2}>", X, Y, Z);
        }
    }
}
