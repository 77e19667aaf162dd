/*
 * Lets a delegate veto new values before they reach the base setter; with no delegate set, every
 * value is accepted.
 */
using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// A menu property with a Validation delegate
    /// </summary>
    public class ValidatedMenuProperty<TValue>
        : MenuProperty<TValue>
    {
        public Func<TValue, bool> Validate { get; set; }

        public ValidatedMenuProperty(TValue value)
            : base(value)
        { }

        public override bool SetValue(Object value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials author, bool forceChanged = false)
        {
            // A rejected value leaves the property untouched and returns false, the same result as
            // an unchanged value.
            var validOrNull = Validate == null || Validate((TValue)value);

            // forceChanged is passed on to the base method.
            if (validOrNull)
                return base.SetValue(value, author, forceChanged);

            return false;
        }

        public override void SetValue(TValue value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials author)
        {
            // The typed overload silently drops a rejected value.
            var validOrNull = Validate == null || Validate((TValue)value);

            if(validOrNull)
                base.SetValue(value, author);
        }
    }
}
