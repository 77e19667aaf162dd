using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// Monitor a property and provide a different view of its value.
    /// This class provides methods to reverse the changes from the mutated value to the underlying original value. It is useful when you want to 
    /// display a different value but need the original property value.
    /// </summary>
    public class MutatedActionParameter : ActionParameter
    {

        private ActionParameter parent;
        /// <summary>
        /// Initialises a new instance of <see cref="MutatedActionParameter"/>
        /// </summary>
        /// <param name="id">The id of the new parameter</param>
        /// <param name="parent">The parameter/property that will be monitored.</param>
        public MutatedActionParameter(string id, ActionParameter parent)
        {
            // A null parent makes the event subscription throw, which is reported as a script
            // error that names this id.
            try
            {
                this.Id = id;
                this.Parent = parent;
                // The subscription is never removed, so the parent keeps this wrapper alive for as
                // long as it lives.
                parent.ValueChanged += new EventHandler(parent_ValueChanged);
            }
            catch (NullReferenceException ex)
            {
                throw new ObvolinActionScriptException("Couldn't bind MutatedActionParamenter " + id + " to parent, did you forget to initialise the parent?", ex);
            }
        }



        /// <summary>
        /// Called when the value of the monitored parameter changes. This should not be called externally
        /// </summary>
        void parent_ValueChanged(object sender, EventArgs e)
        {
            // Only change arguments of this type carry the old value and author; any other
            // notification is passed on with no old value and empty credentials.
            if (e is ActionParameterChangedEventArgs)
            {
                ActionParameterChangedEventArgs apc = (ActionParameterChangedEventArgs)e;
                this.OnValueChanged(apc.OldValue, apc.Author);
            }
            else
                this.OnValueChanged(null, Menus.Property.MenuPropertyAuthorCredentials.Empty);
            
        }

        /// <summary>
        /// Gets/sets the parameter being monitored.
        /// </summary>
        public ActionParameter Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Gets/sets the value
        /// </summary>
        public override object Value
        {
            get
            {
                return this.parent.Value;
            }
            set
            {
                this.parent.Value = value;
            }
        }

        /// <summary>
        /// Sets the value to be passed through to the underlying property
        /// </summary>
        /// <param name="value">The new value</param>
        /// <param name="author">The author affecting the change</param>
        /// <param name="forceChanged">When true, changed is registered regardless even if setting to the same value</param>
        /// <returns>True if the value changes, false otherwise</returns>
        public override bool SetValue(object value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials author, bool forceChanged = false)
        {
            bool changed = false;

            // Nothing changes when both values are null or when Equals reports them equal, unless
            // forceChanged is set.
            if (forceChanged || this.Value == null && value != null || this.Value != null && !this.Value.Equals(value))
            {

                changed = true;

                // The child handler is moved from the old value to the new one so that only the
                // current value reports inner changes.
                if (this.Value is IChangeNotify)
                    ((IChangeNotify)this.Value).ValueChanged -= new EventHandler(this.OnChildValueChanged);

                var oldValue = this.Value;

                // The coerced value is written through to the parent, so the parent's own change
                // event also fires and reaches this instance through parent_ValueChanged.
                bool parentChanged = this.parent.SetValue(CoerceValue(value), author);

                this.value = Value;

                if (this.Value is IChangeNotify)
                    ((IChangeNotify)this.Value).ValueChanged += new EventHandler(this.OnChildValueChanged);

                // A notification is raised here only when the parent did not report a change of its own.
                if (!parentChanged)
                    OnValueChanged(oldValue, author);
            }
            return changed;
        }


        /// <summary>
        /// Returns the string representation of the underlying object wrapped by this ActionParameter
        /// </summary>
        /// <returns>The string</returns>
        public override string ToString()
        {
            // Formatting is left to the parent, so any format string set on this wrapper is not
            // applied.
            return this.Parent.ToString();
        }
    }
}
