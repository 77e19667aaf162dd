/*
 * Exposes a set of named properties through a PropertyStore that is created and filled during
 * construction, then relays the store's change notifications as this object's own PropertyChanged
 * event. Derived classes override InitialiseProperties to set starting values. Dispose detaches
 * the relay and then disposes the store.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Menus.Property
{
    public abstract class PropertyObject : IDisposable
    {
        public PropertyObject()
        {
            // Runs from the base constructor, so an InitialiseProperties override executes before
            // any derived constructor body.
            RegisterProperties();
        }

        protected PropertyStore Properties { get; set; }

        private void RegisterProperties()
        {
            Properties = new PropertyStore();

            Properties.RegisterProperties(this, null);
            // Attached before InitialiseProperties, so changes made there already pass through
            // OnPropertyChanged, though no outside handler can be subscribed yet.
            Properties.PropertyChanged += OnPropertyChanged;
            InitialiseProperties();
        }

        protected virtual void InitialiseProperties()
        {
        }

        protected virtual void OnPropertyChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // Re-raises with this object as sender instead of the store.
            PropertyChanged?.Invoke(this, e);
        }

        public event EventHandler<ActionParameterChangedEventArgs> PropertyChanged;

        public virtual IEnumerable<ActionParameter> GetProperties()
        {
            return Properties.GetProperties();
        }

        public virtual object GetPropertyValue(string id)
        {
            return Properties.GetProperty(id).Value;
        }

        public virtual bool TryGetProperty(string id, out ActionParameter property)
        {
            return Properties.TryGetProperty(id, out property);
        }

        public T GetPropertyValue<T>(string id)
        {
            // A stored value of another type throws InvalidCastException, and a null value with a
            // value-type T throws NullReferenceException.
            return (T)GetPropertyValue(id);
        }

        public bool PropertyExists(string id)
        {
            return Properties.PropertyExists(id);
        }

        public virtual void SetPropertyValue<T>(string id, T value)
        {
            Properties.SetProperty(id, value);
        }

        public virtual void SetPropertyValue<T>(string id, T value, MenuPropertyAuthorCredentials author)
        {
            Properties.SetProperty(id, value, author);
        }

        public virtual bool TrySetProperty(string id, object value, MenuPropertyAuthorCredentials author)
        {
            return Properties.TrySetProperty(id, value, author);
        }

        public virtual void Dispose()
        {
            // Detaching first means the store no longer holds this object's handler once it is
            // disposed.
            Properties.PropertyChanged -= OnPropertyChanged;
            Properties.Dispose();
        }
    }
}
