using System.Collections;
using System.Collections.Generic;

namespace Weltezo.General.Utilities.Numerics
{
    /// <summary>
    /// A 3x3 matrix of doubles, filled row by row with a collection initialiser
    /// (<c>new Matrix3x3_D { { a, b, c }, { d, e, f }, { g, h, i } }</c>); it enumerates its columns.
    /// </summary>
    public class Matrix3x3_D : IEnumerable<Vector3_D>
    {
        private readonly double[,] m = new double[3, 3];
        private int rowsAdded;

        /// <summary>
        /// Sets the next row; a fourth row throws IndexOutOfRangeException.
        /// </summary>
        public void Add(double column1, double column2, double column3)
        {
            m[rowsAdded, 0] = column1;
            m[rowsAdded, 1] = column2;
            m[rowsAdded, 2] = column3;
            rowsAdded++;
        }

        public Vector3_D Column1 => new Vector3_D(m[0, 0], m[1, 0], m[2, 0]);
        public Vector3_D Column2 => new Vector3_D(m[0, 1], m[1, 1], m[2, 1]);
        public Vector3_D Column3 => new Vector3_D(m[0, 2], m[1, 2], m[2, 2]);

        /// <summary>
        /// The inverse through the adjugate; a singular matrix gives infinite or NaN cells.
        /// </summary>
        public Matrix3x3_D GetInverse()
        {
            double c00 = m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1];
            double c01 = m[1, 2] * m[2, 0] - m[1, 0] * m[2, 2];
            double c02 = m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0];
            double det = m[0, 0] * c00 + m[0, 1] * c01 + m[0, 2] * c02;

            return new Matrix3x3_D
            {
                { c00 / det, (m[0, 2] * m[2, 1] - m[0, 1] * m[2, 2]) / det, (m[0, 1] * m[1, 2] - m[0, 2] * m[1, 1]) / det },
                { c01 / det, (m[0, 0] * m[2, 2] - m[0, 2] * m[2, 0]) / det, (m[0, 2] * m[1, 0] - m[0, 0] * m[1, 2]) / det },
                { c02 / det, (m[0, 1] * m[2, 0] - m[0, 0] * m[2, 1]) / det, (m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0]) / det },
            };
        }

        /// <summary>
        /// The matrix applied to a column vector.
        /// </summary>
        public static Vector3_D operator *(Matrix3x3_D matrix, Vector3_D vector)
        {
            var m = matrix.m;
            return new Vector3_D(
                m[0, 0] * vector.X + m[0, 1] * vector.Y + m[0, 2] * vector.Z,
                m[1, 0] * vector.X + m[1, 1] * vector.Y + m[1, 2] * vector.Z,
                m[2, 0] * vector.X + m[2, 1] * vector.Y + m[2, 2] * vector.Z);
        }

        public IEnumerator<Vector3_D> GetEnumerator()
        {
            return new Matrix3x3_D_Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
