using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Data.SqlCommand;
using Weltezo.Data.Undo;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Base of the stored objects: its <see cref="DbObjectAttribute"/> names the table and its
    /// <see cref="DbFieldAttribute"/> fields are the columns. Once bound (inserted or read from the
    /// database) a change made through <see cref="Update"/> goes into a transaction together with
    /// its undo operation.
    /// </summary>
    public abstract class DbObject : IDbObject
    {
        protected readonly DbSchema schema;

        protected DbObject()
        {
            schema = DbObjectFactory.GetDbSchema(GetType());
        }

        public virtual string XmlNodeName
        {
            get { return GetType().Name; }
        }

        public bool IsBound { get; set; }

        public string TableId
        {
            get { return schema.TableId; }
        }

        public virtual object GetKey()
        {
            return schema.GetKey(this);
        }

        public IEnumerable<IDbFieldSchema> GetKeyProperties()
        {
            return schema.KeyProperties;
        }

        /// <summary>
        /// Records a change of a column: when bound, the update and an undo operation holding the
        /// old value go into the transaction (the thread's context transaction when none is
        /// given); when unbound nothing is recorded. Callers set the field themselves.
        /// </summary>
        protected void Update(string propertyId, object oldValue, object newValue, Transaction transaction = null)
        {
            if (!IsBound)
            {
                return;
            }

            transaction = transaction ?? TransactionContext.GetContextTransaction();
            transaction.Add(schema[propertyId].GetUpdateCommand(this, newValue));
            transaction.Add(new UndoUpdateOperation(TableId, GetKey(), propertyId) { OldValue = oldValue });
        }

        /// <summary>
        /// Adds a column value, converted for the database, to the insert of this object.
        /// </summary>
        protected void Insert(InsertCommand insert, string propertyId, object value)
        {
            insert.Value(propertyId, schema[propertyId].ConvertToDatabase(value));
        }

        /// <summary>
        /// A copy of a column's value as that column's schema clones it.
        /// </summary>
        protected T CloneValue<T>(T value, string propertyId)
        {
            return (T)schema[propertyId].Clone(value);
        }

        /// <summary>
        /// A column's value, or else the value of a public property marked with
        /// <see cref="DbPropertyAttribute"/>.
        /// </summary>
        public virtual T GetPropertyValue<T>(string id)
        {
            if (schema.TryGetField(id, out var field))
            {
                return (T)field.GetValue(this);
            }
            return schema.GetPublicPropertyValue<T>(this, id);
        }

        /// <summary>
        /// Sets a column's value, recording the change when bound, or else sets a public property
        /// marked with <see cref="DbPropertyAttribute"/>.
        /// </summary>
        public virtual void SetPropertyValue<T>(string id, T value)
        {
            if (schema.TryGetField(id, out var field))
            {
                Update(id, field.GetValue(this), value);
                field.SetValue(this, value);
            }
            else
            {
                schema.SetPublicPropertyValue(this, id, value);
            }
        }

        protected virtual void SetField(string propertyId, object value)
        {
            schema[propertyId].SetValue(this, value);
        }

        public virtual object GetFieldValue(string id)
        {
            return schema[id].GetValue(this);
        }

        /// <summary>
        /// Sets a column's field from the value read from the database.
        /// </summary>
        public virtual void SetFieldFromDatabase(string propertyId, object value)
        {
            schema[propertyId].SetValueFromDatabase(this, value);
        }

        /// <summary>
        /// Writes this object as an element named <see cref="XmlNodeName"/>.
        /// </summary>
        public virtual void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);
            SaveProperties(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the columns as attributes; overrides add their child elements after this.
        /// </summary>
        protected virtual void SaveProperties(XmlWriter writer)
        {
            foreach (var field in schema.Fields)
            {
                field.Save(writer, this);
            }
        }

        public virtual void Load(XPathNavigator node, ILoadReporter loadReporter)
        {
            LoadProperties(node, loadReporter);
        }

        protected virtual void LoadProperties(XPathNavigator node, ILoadReporter loadReporter)
        {
            foreach (var field in schema.Fields)
            {
                field.Load(node, this, loadReporter);
            }
        }
    }
}
