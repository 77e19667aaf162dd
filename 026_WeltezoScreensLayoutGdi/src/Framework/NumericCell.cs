using System;
using System.Globalization;

namespace Weltezo.Screens.Framework
{
    /// <summary>
    /// A cell holding a number, which the grid's owner can step up or down by a given amount.
    /// </summary>
    public class NumericCell : HungryTextBoxCell
    {
        public override Type ValueType
        {
            get { return typeof(decimal); }
        }

        public override object DefaultNewRowValue
        {
            get { return 0m; }
        }

        /// <summary>
        /// Adds <paramref name="increment"/> to the value, kept in the cell's value type.
        /// </summary>
        public virtual void Add(object increment)
        {
            SetSum(Convert.ToDecimal(increment, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Subtracts <paramref name="decrement"/> from the value, kept in the cell's value type.
        /// </summary>
        public virtual void Subtract(object decrement)
        {
            SetSum(-Convert.ToDecimal(decrement, CultureInfo.InvariantCulture));
        }

        private void SetSum(decimal change)
        {
            // An empty cell counts as zero.
            decimal current = Value == null || Value is DBNull ? 0m : Convert.ToDecimal(Value, CultureInfo.InvariantCulture);
            Value = Convert.ChangeType(current + change, ValueType, CultureInfo.InvariantCulture);
        }
    }
}
