using System;
using System.Collections.Generic;
using Weltezo.Data.Undo;
using Weltezo.Menus;
using Weltezo.Menus.Property;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    ///     Represents a database object with extra features that allows it to serve as a
    ///     menu provider, with runtime access to the parameters through the IMenuProvider interface
    /// </summary>
    public abstract class DbMenuPropertyObject : DbObject, IDisposable
    {
        /// <summary>
        /// The constructor runs RegisterProperties before any derived constructor body, so
        /// InitialiseProperties overrides see derived fields still at their defaults.
        /// </summary>
        public DbMenuPropertyObject()
        {
            // Wire up the parameter provider
            RegisterProperties();
        }

        /// <summary>
        ///     Gets or sets the parameter provider.
        /// </summary>
        /// <value>The parameter provider.</value>
        protected PropertyStore Properties { get; set; }

        private void RegisterProperties()
        {
            // Wire up the parameters
            Properties = new PropertyStore();
            // Properties are registered against this instance before the change handler is
            // attached, so any values set during registration are not logged.
            Properties.RegisterProperties(this,null);
            Properties.PropertyChanged += OnPropertyChanged;
            // InitialiseProperties runs after the handler is attached, so values it sets are
            // logged when the object is already bound.
            InitialiseProperties();
        }

        protected virtual void InitialiseProperties()
        {
        }


        /// <summary>
        /// Changes made while unbound, or authored by the database itself, are not written back;
        /// without the author check, every load from the database would queue an update and an undo
        /// entry.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // Record the change in the transaction log
            if (IsBound && !ReferenceEquals(e.Author, MenuPropertyAuthorCredentials.Database))
            {
                // Properties with no matching schema field are still propagated to listeners below
                // but never persisted.
                if (schema.TryGetField(e.PropertyId, out var propertySchema))
                {
                    // The update and its undo entry go into the transaction of the current
                    // context, so they commit or abandon together with the rest of that
                    // transaction.
                    var transaction = TransactionContext.GetContextTransaction();
                    transaction.Add(new SqlCommand.UpdateCommand(this)
                        .Value(e.PropertyId, propertySchema.ConvertToDatabase(e.NewValue)));

                    // When the transaction skips logging, the database still receives the update
                    // but no undo entry is recorded.
                    if (!transaction.SkipLog)
                    {
                        // The undo entry records the table, key and property id with the old
                        // native value, not the database-converted one.
                        transaction.Add(new UndoUpdateOperation(TableId, GetKey(), e.PropertyId)
                        {
                            OldValue = e.OldValue
                        });
                    }
                }
            }

            // Propogate the change further up the chain
            PropertyChanged?.Invoke(this, e);
        }

        public event EventHandler<ActionParameterChangedEventArgs> PropertyChanged;

        public IEnumerable<ActionParameter> GetProperties()
        {
            return Properties.GetProperties();
        }
        /// <summary>
        /// Menu properties take precedence over base fields with the same id.
        /// </summary>
        public object GetPropertyValue(string id)
        {
            if (Properties.TryGetProperty(id, out var parameter))
            {
                return parameter.Value;
            }

            return base.GetPropertyValue<object>(id);
        }

        public bool TryGetProperty(string id, out ActionParameter property)
        {
            return Properties.TryGetProperty(id,out property);
        }

        /// <summary>
        /// The cast throws InvalidCastException when the stored value is not a T; for value types a
        /// null value also throws.
        /// </summary>
        public override T GetPropertyValue<T>(string id)
        {
            if (Properties.TryGetProperty(id, out var parameter))
            {
                return (T) parameter.Value;
            }

            return base.GetPropertyValue<T>(id);
        }

        /// <summary>
        ///     Sets the property value, and in doing so updates the properties in the transaction log.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        public void SetPropertyValue<T>(string id, T value, MenuPropertyAuthorCredentials author)
        {
            if (Properties.TryGetProperty(id, out var parameter))
            {
                // Passing the author lets OnPropertyChanged decide whether the change is logged;
                // the Database author suppresses logging.
                parameter.SetValue(value,author,false);
            }
            else
            {
                base.SetPropertyValue(id,value);
            }
        }

        public override void SetPropertyValue<T>(string id, T value)
        {
            if (Properties.TryGetProperty(id, out var parameter))
            {
                // This overload assigns Value directly, carrying no author.
                parameter.Value = value;
            }
            else
            {
                base.SetPropertyValue(id,value);
            }
        }

        /// <summary>
        ///     Sets a delta value on a property
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="KeyNotFoundException">Failed to set property</exception>
        public void SetPropertyDelta(string id, PropertyDelta value, MenuPropertyAuthorCredentials author)
        {
            // Unlike SetPropertyValue, a delta has no base-field fallback, so an unknown id
            // throws.
            if (Properties.TryGetProperty(id, out var parameter))
            {
                parameter.SetValue(value, author, false);
            }
            else
            {
                throw new KeyNotFoundException(string.Format("Failed to set property. Property {0} does not exist", id));
            }
        }


        /// <summary>
        ///     Sets a field in the database item. Normally you would not use this function, but it is provided in
        ///     case you need to bypass update propogation (properties control this).
        ///     You can either set and get the value directly through <see cref="GetFieldValue" />
        ///     More likely, you would use the Property readers to access the properties in your object -
        ///     <see cref="GetPropertyValue" /> and <see cref="SetPropertyValue" />
        /// </summary>
        /// <param name="propertyId">The property id.</param>
        /// <param name="value">The value.</param>
        protected override void SetField(string propertyId, object value)
        {
            // Fields backed by a menu property are set with the Empty author, which is not the
            // Database author, so a bound object still logs the change.
            if (Properties.TryGetProperty(propertyId, out var parameter))
            {
                parameter.SetValue(value,MenuPropertyAuthorCredentials.Empty,false);
            }
            else
            {
                base.SetField(propertyId,value);
            }
        }

        public override object GetFieldValue(string id)
        {
            if (Properties.TryGetProperty(id, out var parameter))
            {
                return parameter.Value;
            }

            return base.GetFieldValue(id);
        }

        /// <summary>
        /// The value is converted through the schema before it reaches the property store;
        /// schema[propertyId] throws KeyNotFoundException when the id has no field schema, even
        /// when the fallback path would apply.
        /// </summary>
        public override void SetFieldFromDatabase(string propertyId, object value)
        {
            // The Database author marks the change as loaded, so OnPropertyChanged skips the
            // update and undo log.
            if (!Properties.TrySetProperty(propertyId, schema[propertyId].ConvertFromDatabase(value),
                MenuPropertyAuthorCredentials.Database))
            {
                base.SetFieldFromDatabase(propertyId,value);
            }
        }

        /// <summary>
        /// The handler is detached before the store is disposed so that disposal cannot raise
        /// logged changes.
        /// </summary>
        public virtual void Dispose()
        {
            Properties.PropertyChanged -= OnPropertyChanged;
            Properties.Dispose();
        }
    }
}
