using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Pairs a handle with grid position, scale and angle. Equality, hashing and CompareTo use only
    /// the handle, so two pairs for the same handle at different positions are equal.
    /// </summary>
    public class HandleOrderPair<THandle> : IComparable where THandle : Handle
    {
        /// <summary>
        /// Marks an unset order coordinate; both OrderX and OrderY start at this value.
        /// </summary>
        public const int EmptyOrder = -1;

        private THandle handle;
        private float angle;
        private float orderX = EmptyOrder;
        private float orderY = EmptyOrder;
        private float scale=1f;

		public HandleOrderPair(THandle handle)
        {
            this.Handle = handle;
        }

        public HandleOrderPair(THandle handle, float order)
        {
            this.Handle=handle;
            // OrderY stays EmptyOrder.
            this.OrderX=order;
        }

		/// <summary>
		/// Creates a new handle order pair from a source pair.
		/// </summary>
        public HandleOrderPair(HandleOrderPair<THandle> source)
        {
            // Copies every field; the handle reference is shared, not cloned.
            this.Handle=source.Handle;
            this.OrderX=source.OrderX;
            this.OrderY = source.OrderY;
            this.Scale = source.Scale;
            this.Angle = source.Angle;
        }


        /// <summary>
		/// Gets the handle.
		/// </summary>
		/// <value>
        /// The handle.
        /// </value>
        public THandle Handle
        {
            get { return this.handle; }
			set { this.handle = value; }
        }

        /// <summary>
		/// Gets the orderX.
		/// </summary>
		/// <value>
        /// The order X.
        /// </value>
        public float OrderX
        {
            get { return this.orderX; }
            set { this.orderX = value; }
        }
        /// <summary>
		/// Gets the order y.
		/// </summary>
		/// <value>
        /// The order y.
        /// </value>
        public float OrderY
        {
            get { return this.orderY; }
			set { this.orderY = value; }
        }

        public float Scale
        {
          get { return this.scale; }
          set { this.scale = value;  }
        }

        /// <summary>
        /// Gets the angle.
        /// </summary>
        /// <value>
        /// The angle.
        /// </value>
        public float Angle
        {
            get { return angle; }
			set { angle = value; }
        }

		/// <summary>
		/// Explicit cast operator from Handle to HandleOrderPair
		/// </summary>
        public static explicit operator HandleOrderPair<THandle>(THandle handle)
        {
            try
            {
                return new HandleOrderPair<THandle>(handle);
            }
            catch (ArgumentNullException argumentNullException)
            {
                throw new InvalidCastException("Tried to cast a HandleOrderPair from a null handle", argumentNullException);
            }
        }
		/// <summary>
		/// Explicit cast operator from Pair to HandleOrderPair
		/// </summary>
		public static explicit operator HandleOrderPair<THandle>(Wintellect.PowerCollections.Pair<THandle, int> pair)
		{
			try
			{
				// The int in the pair becomes OrderX, e.g. (h, 4) gives OrderX 4.0 and OrderY -1.
				return new HandleOrderPair<THandle>(pair.First, (float)pair.Second);
			}
			catch (ArgumentNullException argumentNullException)
			{
				throw new InvalidCastException("Tried to cast a HandleOrderPair from a null handle reference in a PowerCollections pair", argumentNullException);
			}
		}


		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
        {
			// A pair also equals a bare Handle that equals its handle.
			if (obj is HandleOrderPair<THandle>)
				return Handle.Equals(((HandleOrderPair<THandle>)obj).Handle);
			else if (obj is Handle)
				return Handle.Equals((Handle)obj);
			else
				return false;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object; generic typed.
		/// </summary>
		/// <param name="other">The object to compare with the current object.</param>
		/// <returns>
		///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(HandleOrderPair<THandle> other)
        {
			return !Object.Equals(other, null) && Handle.Equals(other.Handle);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
        {
			// Derived from the handle alone, to stay consistent with Equals.
			return Handle.GetHashCode();
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
        {
			// Gives e.g. "<handle> Order: (2, -1)" for a pair with OrderX 2 and unset OrderY.
			return String.Format("{0} Order: ({1}, {2})", Handle, OrderX, OrderY);
		}

		#region IComparable members
		/// <summary>
		/// Compares to by the handle.
		/// </summary>
		/// <param name="other">The other HandleOrderPair to compare this instance to.</param>
		public int CompareTo(HandleOrderPair<THandle> other)
        {		
			// Orders by the handle's own comparison, not by grid position; HandleOrderXYComparer
			// sorts by position.
			return Handle.CompareTo(other.Handle);
		}

		/// <summary>
		/// Compares to.
		/// </summary>
		/// <param name="obj">Anything to compare to this HandleOrderPair</param>
		public int CompareTo(object obj)
        {
			// Null sorts before any pair. Only a THandle or a HandleOrderPair<THandle> can be
			// compared; other types throw ArgumentException.
			if (obj == null)
				return 1;
			else if (obj is THandle)
				return Handle.CompareTo((THandle)obj);
			else if (obj is HandleOrderPair<THandle>)
				return Handle.CompareTo(((HandleOrderPair<THandle>)obj).Handle);
			else
				throw new ArgumentException("Attempted to compare an invalid object type with this HandleOrderPair", "obj");
		}
		
		#endregion
	}

    public static class HandleOrderPairExtensions
    {
        /// <summary>
        /// Determines the maximum OrderX and OrderY of all pairs in an enumerator
        /// </summary>
        /// <param name="source"></param>
        /// <param name="maxX">The maximum OrderX</param>
        /// <param name="maxY">The maximum OrderY</param>
        public static void Max<THandle>(this IEnumerable<HandleOrderPair<THandle>> source, out float maxX, out float maxY) where THandle : Handle
        {
            // Starting at zero means negative orders are never reported and an empty source gives
            // 0 for both.
            maxX = 0;
            maxY = 0;

            // For every pair in the source, check if the order is greater than the current max.
            foreach (HandleOrderPair<THandle> pair in source)
            {
                if (pair.OrderX > maxX)
                {
                    maxX = pair.OrderX;
                }

                if (pair.OrderY > maxY)
                {
                    maxY = pair.OrderY;
                }
            }
        }
    }
}
