/*
 * Pairs a handle with two float sort keys, OrderX and OrderY. Equality, hashing and the
 * IComparable ordering all go through the handle alone and ignore both keys. HandleOrderXYComparer
 * gives the other ordering: by OrderX, falling back to OrderY when the X values count as equal. A
 * pair can be built from a bare handle, from a handle and one order, as a copy of another pair, or
 * by explicit cast from a handle or from a PowerCollections Pair whose int becomes OrderX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.General.Utilities;
using Wintellect.PowerCollections;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.General.Utilities.Extensions;

namespace Weltezo.Titan.Controllers.Handles
{
    public class HandleOrderPair<THandle> : IComparable where THandle : Handle
    {
        public const int EmptyOrder = -1;

        private THandle handle = null;
        /// <summary>
        /// Gets or sets the handle.
        /// </summary>
        /// <value>The handle.</value>
        public THandle Handle
        {
            get { return handle; }
            set { this.handle = value; }
        }

        /// <summary>
        /// Both order keys start at -1, the same value as EmptyOrder. A pair built from a handle
        /// alone keeps that value in both keys.
        /// </summary>
        private float orderX = -1;
        /// <summary>
        /// Gets or sets the order X.
        /// </summary>
        /// <value>The order X.</value>
        public float OrderX
        {
            get { return orderX; }
            set { this.orderX = value; }
        }
        private float orderY = -1;
        /// <summary>
        /// Gets or sets the order Y.
        /// </summary>
        /// <value>The order Y.</value>
        public float OrderY
        {
            get { return orderY; }
            set { this.orderY = value; }
        }

        public HandleOrderPair(THandle handle)
        {
            this.Handle = handle;
        }
        /// <summary>
        /// Only OrderX is set here; OrderY stays at its -1 default.
        /// </summary>
        public HandleOrderPair(THandle handle, float order)
        {
            this.Handle = handle;
            this.OrderX = order;
        }
        /// <summary>
        /// Copies the handle reference and both keys. The handle object is shared with the source
        /// pair, not copied.
        /// </summary>
        public HandleOrderPair(HandleOrderPair<THandle> source)
        {
            this.Handle = source.Handle;
            this.OrderX = source.OrderX;
            this.OrderY = source.OrderY;
        }

        public static explicit operator HandleOrderPair<THandle>(THandle handle)
        {
            try
            {
                return new HandleOrderPair<THandle>(handle);
            }
            catch (ArgumentNullException e)
            {
                throw new InvalidCastException("Tried to cast a HandleOrderPair from a null handle", e);
            }
        }

        public static explicit operator HandleOrderPair<THandle>(Pair<THandle, int> pair)
        {
            try
            {
                // The int order becomes a float OrderX, and OrderY stays at -1.
                return new HandleOrderPair<THandle>(pair.First, (float)pair.Second);
            }
            catch (ArgumentNullException e)
            {
                throw new InvalidCastException("Tried to cast a HandleOrderPair from a null handle reference in a PowerCollections pair", e);
            }
        }


        /// <summary>
        /// The order keys take no part here. A pair also equals a bare Handle when the handles are
        /// equal, so two pairs holding one handle with different orders compare as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is HandleOrderPair<THandle>)
                return this.Handle.Equals(((HandleOrderPair<THandle>)obj).Handle);
            else if (obj is Handle)
                return this.Handle.Equals((Handle)obj);
            return false;
        }
        public bool Equals(HandleOrderPair<THandle> other)
        {
            if (!Object.Equals(other, null))
            {
                return this.Handle.Equals(other.Handle);
            }
            return false;
        }
        /// <summary>
        /// Hashes only the handle, which keeps the hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Handle.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} Order: ({1}, {2})", this.Handle, OrderX, OrderY);
        }

        public int CompareTo(HandleOrderPair<THandle> other)
        {
            return this.Handle.CompareTo(other.Handle);
        }
        /// <summary>
        /// Null sorts before this pair (the method returns 1). A bare handle or another pair is
        /// compared by handle, and any other type throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            //NOTE: to be comparable in using another scheme, this will need to be changed. see HandleOrderXYComparer<T> for an example
            if (obj == null)
            {
                return 1;
            }
            else if (obj is THandle)
            {
                return this.Handle.CompareTo((THandle)obj);
            }
            else if (obj is HandleOrderPair<THandle>)
            {
                return this.Handle.CompareTo(((HandleOrderPair<THandle>)obj).Handle);
            }
            throw new ArgumentException("Attempted to compare an invalid object type with this HandleOrderPair", "obj");
        }



    }
    public class HandleOrderXYComparer<TPair, THandle> : IComparer<TPair>
        where TPair : HandleOrderPair<THandle>
        where THandle : Handle
    {
        #region IComparer<TPair> Members

        /// <summary>
        /// Example: OrderX values 1 and 3 give a difference of -2, so the result is -1. Values 2
        /// and 2 give a difference of 0, which DoubleUtil.IsZero accepts, so the OrderY values
        /// decide.
        /// </summary>
        public int Compare(TPair a, TPair b)
        {
            var orderX = a.OrderX - b.OrderX;
            if (DoubleUtil.IsZero(orderX))
            {
                return a.OrderY.CompareTo(b.OrderY);
            }
            return orderX < 0 ? -1 : 1;
        }

        #endregion

    }
}
