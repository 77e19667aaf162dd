using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// A property that is distributed to remote clients.
    /// </summary>
    public class DistributedProperty<TValue> : MenuProperty<TValue>
    {
        public DistributedProperty()
            : this(default(TValue))
        {
        }

        /// <summary>
        /// Turns a value stored by an older version (the value and the version it was stored with)
        /// into a value of this property's form.
        /// </summary>
        public Func<object, Version, object> CoerseOldCallback { get; set; }

        /// <summary>
        /// Takes the loaded value through <see cref="CoerseOldCallback"/>; true when that changed it.
        /// </summary>
        public override bool UpgradeValue(object loadedValue, Version fromVersion, Property.MenuPropertyAuthorCredentials author)
        {
            var upgraded = CoerseOldCallback == null ? loadedValue : CoerseOldCallback(loadedValue, fromVersion);
            SetValue(upgraded, author);
            return !Equals(upgraded, loadedValue);
        }

        /// <summary>
        /// Initializes a instance of <see cref="DistributedProperty&lt;TValue&gt;"/>
        /// </summary>
        /// <param name="value">The initial value</param>
        public DistributedProperty(TValue value)
            : base(value)
        {
            // Both constructors mark the property as persisted, so any distributed value is also
            // stored.
            Persist = true;
        }

        /// <summary>
        /// Initialises a remote property 
        /// </summary>
        /// <param name="value">The current value</param>
        /// <param name="coerceHandler">The delegate called when coercion is required</param>
        /// <param name="valueChangeHandler">The delegate called when the value changes</param>
        public DistributedProperty(TValue value, CoercionHandler<TValue> coerceHandler, EventHandler valueChangeHandler)
            : base(value, coerceHandler, valueChangeHandler)
        {
            Persist = true;
        }
    }
}
