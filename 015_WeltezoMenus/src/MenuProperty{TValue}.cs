using System;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    /// <summary>
    ///   Menu Prop Template for easier creation of menu properties of a given type
    /// </summary>
    public class MenuProperty<TValue> : MenuProperty
    {
        #region Constructors
        public MenuProperty() : this(default(TValue))
        {
        }

        public MenuProperty(TValue value) : base(value)
        {
        }

        /// <summary>
        /// The callback is assigned only after the base constructor has stored the value, so the
        /// initial value never goes through this callback.
        /// </summary>
        public MenuProperty(TValue value, CoercionHandler<TValue> coerceHandler, EventHandler valueChangeHandler = null) : this(value)
        {
            CoerceCallback = coerceHandler;
            // A null handler is allowed and simply means no listener is attached.
            if (valueChangeHandler != null)
            {
                this.ValueChanged += valueChangeHandler;
            }
        }
        #endregion

        public TValue Value
        {
            get { return (TValue)base.Value; }
            set { base.Value = value; }
        }

        /// <summary>
        /// Its change events carry the values typed, as <see cref="ActionParameterChangedEventArgs{TValue}"/>.
        /// </summary>
        protected override ActionParameterChangedEventArgs CreateValueChangedEventArgs(object oldValue, MenuPropertyAuthorCredentials author)
        {
            return new ActionParameterChangedEventArgs<TValue>(this, oldValue, author);
        }

        /// <summary>
        ///   Attempts to set the value of the specified property.
        /// </summary>
        /// <param name="value">The new value for the identified item</param>
        /// <param name="author">The author making the request.</param>
        public virtual void SetValue(TValue value, MenuPropertyAuthorCredentials author)
        {
            // This overload never forces a change notification, and it discards the result saying
            // whether the value was accepted.
            base.SetValue(value, author, false);
        }

        public override bool SetValue(object value, MenuPropertyAuthorCredentials author, bool forceChanged = false)
        {
            return base.SetValue(value, author, forceChanged);
        }

        // Value coercion handler
        protected override object CoerceValue(object value)
        {
            value = base.CoerceValue(value);
            // Base coercion runs first and the typed callback only sees its result, which is cast
            // to TValue, so the base must return a TValue or the cast throws.
            return CoerceCallback != null ? CoerceCallback((TValue) value) : value;
        }

        public CoercionHandler<TValue> CoerceCallback { get; set; }
        public TValue DefaultValue { get { return (TValue) base.DefaultValue; } set { base.DefaultValue = value; } }
        #region Min and Max
        public TValue MinValue { get; set; }
        public TValue MaxValue { get; set; }
        #endregion Min and Max

        #region Clipping
        public override Type GetValueType() { return typeof(TValue); }

        /// <summary>
        ///   Sets up the clipValues for the property
        /// </summary>
        public ClippingType ClipValue { set { if (value != ClippingType.NC) SetClippingFromType(value); } }

        #endregion
    }
}
