/*
 * Contract for one persisted field of a DbObject type, as held in DbSchema's field map. Through it
 * a field is read or written on an instance, converted to and from its database form, saved or
 * loaded as XML, and turned into an update command. DbSchema reads
 * FieldAttributeDecoration.PrimaryKey to choose the key fields and GetValue to build an object's
 * key.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Data.SqlCommand;

namespace Weltezo.Data.DbProperties
{
    public interface IDbFieldSchema
    {
        Func<object, object> Clone { get; set; }

        object CloneValue(object item);

        Func<object, object> ConvertFromDatabase { get; set; }

        Func<object, object> ConvertToDatabase { get; set; }

        /// <summary>
        /// Returns the SQLite type name
        /// </summary>
        /// <value>
        /// The type of the db.
        /// </value>
        string DbType { get; }

        string Id { get; }

        bool Nullable { get; }

        IDbFieldAttribute FieldAttributeDecoration { get; }

        void SetValueFromDatabase(object item, object dbValue);

        object GetValueForDatabase(object NewObject);

        object GetValue(object item);

        void SetValue(object item, object value);

        void Save(XmlWriter writer, object dbObject);

        void Load(XPathNavigator node, IDbObject dbObject, ILoadReporter loadReporter);

        UpdateCommand GetUpdateCommand(DbObject dbObject, object newValue);
    }
}
