/*
 * Walks a 3x3 matrix's columns in order. MoveNext advances a shared index, and Current maps that
 * index to a column, so Current is valid only after MoveNext returns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Weltezo.General.Utilities.Numerics
{
    /// <summary>
    /// Enumerates the columns of a <see cref="Matrix3x3_D"/>.
    /// </summary>
    public class Matrix3x3_D_Enumerator : IEnumerator<Vector3_D>
    {
        private Matrix3x3_D_Enumerator()
        {
        }

        public Matrix3x3_D_Enumerator(Matrix3x3_D mtx)
        {
            M = mtx;
        }

        private Matrix3x3_D M;
        /// <summary>
        /// Starts at -1, before the first column. Reset returns it here.
        /// </summary>
        private int columnIdx = -1;

        public Vector3_D Current
        {
            get
            {
                switch (columnIdx)
                {
                    case 0:
                        return M.Column1;

                    case 1:
                        return M.Column2;

                    case 2:
                        return M.Column3;
                }
                // Reached before the first MoveNext or once the index reaches 3 or more.
                throw new InvalidOperationException("Enumerator out of range");
            }
        }

        object IEnumerator.Current => Current;

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            // Pre-increments the index: the first call moves -1 to 0 and returns true, and the
            // fourth reaches 3 and returns false.
            return (++columnIdx) < 3;
        }

        public void Reset()
        {
            columnIdx = -1;
        }
    }
}
