/*
 * Describes one persisted field and builds, once, the delegates that move its value between
 * object, database and XML. Initialise must run first. It fixes FieldType, DbType, Nullable and
 * the type converter, then calls CreateConverters and, when the owning class supports XML,
 * CreateXmlHelpers; all those delegates capture these settings. SetValueFromDatabase,
 * GetValueForDatabase and CloneValue pair the inherited accessors with the converters, while Save
 * and Load call the XML delegates. GetUpdateCommand keeps one UPDATE command per field and clones
 * it, so later updates share its SQL text.
 */
namespace Weltezo.Data.DbProperties
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.XPath;
    using Weltezo.Data.SqlCommand;
    using Weltezo.Data.Undo;

    public abstract class DbFieldSchemaBase : DbObjectAccessor, IDbFieldSchema
    {
        #region Members

        /// <summary>
        /// Chosen in Initialise. When present it takes priority over every built-in conversion and
        /// supplies DbType if the attribute declares none.
        /// </summary>
        IDbTypeConverter TypeConverter;

        /// <summary>
        /// Initialise either assigns both XML delegates or throws, so after it succeeds Save and
        /// Load always have a delegate to call.
        /// </summary>
        protected Action<XmlWriter, object> SaveValueToXml;
        Action<XPathNavigator, IDbObject, ILoadReporter> LoadValueFromXml;

        /// <summary>
        /// UPDATE command built for the first object this field updated; later calls clone it
        /// rather than build its SQL again.
        /// </summary>
        UpdateCommand cachedUpdate;
        #endregion // Members

        #region Creation

        protected void Initialise(Type fieldType, IDbFieldAttribute dbPropertyAttribute, DbObjectAttribute dbObjectAttribute)
        {
            FieldType = fieldType;

            FieldAttributeDecoration = dbPropertyAttribute;

            // Attribute settings come first; the lines below may still replace an empty DbType and
            // force Nullable to true.
            DbType = FieldAttributeDecoration.DbType;

            Nullable = FieldAttributeDecoration.Nullable;

            // Will let the explicitly declared type converter override
            // any other conversion.
            if (FieldAttributeDecoration.TypeConverter != null)
            {
                // Activator.CreateInstance builds the declared converter type, so that type needs
                // a public parameterless constructor.
                TypeConverter = (IDbTypeConverter)Activator.CreateInstance(FieldAttributeDecoration.TypeConverter);
            }
            else
            {
                // If this finds no converter, TypeConverter stays null and CreateConverters falls
                // back to its built-in cases.
                DbTypeConverter.TryGetConverter(FieldType, out TypeConverter);
            }

            // DbType must be settled before CreateConverters, whose blob branch tests it. An empty
            // declaration takes the converter's type, or else the factory's mapping for FieldType.
            if (string.IsNullOrEmpty(DbType))
            {
                if (TypeConverter != null)
                {
                    DbType = TypeConverter.DbType;
                }
                else
                {
                    DbType = DbObjectFactory.GetDbType(FieldType);
                }
            }

            // A Nullable<T> field such as int? is always nullable, even when the attribute says
            // otherwise.
            if (FieldType.IsGenericType && FieldType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                Nullable = true;
            }

            CreateConverters();

            if (dbObjectAttribute.SupportsXmlSerialization)
            {
                CreateXmlHelpers();
            }
            else
            {
                // Throwing delegates make Save or Load fail at call time for classes that opt out
                // of XML, instead of writing nothing.
                SaveValueToXml = (writer, value) => throw new NotSupportedException("This object doesn't support XML serialization");
                LoadValueFromXml = (node, target, loadReporter) => throw new NotSupportedException("This object doesn't support XML serialization");
            }
        }

        protected void CreateConverters()
        {
            // Every branch below assigns all three delegates and the first matching branch wins,
            // so a declared converter overrides even the enum, Guid and blob cases.
            ConvertToDatabase = obj => obj;

            UndoOperation.RegisterType(FieldType);

            if (TypeConverter != null)
            {
                ConvertFromDatabase = dbValue => TypeConverter.ConvertFromDatabase(dbValue);
                ConvertToDatabase = obj => TypeConverter.ConvertToDatabase(obj);
                // Cloning round-trips through the converter, producing a fresh object from its
                // database form; null stays null.
                Clone = obj =>
                 {
                     if (obj != null)
                     {
                         return TypeConverter.ConvertFromDatabase(TypeConverter.ConvertToDatabase(obj));
                     }
                     return null;
                 };
                return;
            }
            if (FieldType.IsEnum)
            {
                // Builds the enum member from the stored integral value, e.g. a stored 2 becomes
                // the member whose value is 2.
                ConvertFromDatabase = dbValue => Enum.ToObject(FieldType, dbValue);
                ConvertToDatabase = obj => obj; // Enums are handled as values in SQLite3
                Clone = obj => obj;
                return;
            }
            if (FieldType == typeof(Guid))
            {
                // Guids are stored as their 16-byte array form; a null or DBNull read gives
                // Guid.Empty.
                ConvertFromDatabase = dbValue => dbValue != DBNull.Value && dbValue != null ? new Guid((byte[])dbValue) : Guid.Empty;
                ConvertToDatabase = obj =>
                 {
                     // For a nullable field Guid.Empty is written as null, so Empty and null share
                     // one database form.
                     if (FieldAttributeDecoration.Nullable && (Guid)obj == System.Guid.Empty)
                     {
                         return null;
                     }
                     return ((Guid)obj).ToByteArray();
                 };
                // Guid is a value type, so the boxed value can be returned as is.
                Clone = obj => obj;
                return;
            }
            if (FieldType == typeof(byte[]))
            {
                ConvertFromDatabase = dbValue => dbValue;
                ConvertToDatabase = obj => obj;
                // Copies the array so the clone and the original don't share bytes; null stays
                // null.
                Clone = obj => ((byte[])obj)?.Clone();
                return;
            }
            if (FieldType == typeof(List<int>))
            {
                ConvertFromDatabase = dbValue =>
                {
                    if (dbValue == null || dbValue == DBNull.Value)
                    {
                        return null;
                    }
                    // Ints are packed as 4 raw bytes each in machine byte order. A list of 3 ints
                    // is a 12-byte blob, and 12 / 4 gives 3 ints back.
                    byte[] bytes = (byte[])dbValue;
                    int[] array = new int[bytes.Length / 4];
                    Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);

                    return new List<int>(array);
                };

                ConvertToDatabase = obj =>
                {
                    if (obj == null)
                    {
                        // A null list is stored as DBNull, which the reader above turns back into
                        // null.
                        return DBNull.Value;
                    }
                    List<int> list = (List<int>)obj;
                    byte[] array = new byte[list.Count * 4];
                    Buffer.BlockCopy(list.ToArray(), 0, array, 0, array.Length);
                    return array;
                };

                Clone = obj => obj == null ? null : new List<int>((List<int>)obj);

                return;
            }

            if (FieldType == typeof(Dictionary<int, int>))
            {
                ConvertFromDatabase = dbValue =>
                {
                    if (dbValue == null || dbValue == DBNull.Value)
                    {
                        return null;
                    }

                    byte[] bytes = (byte[])dbValue;
                    var dictionary = new Dictionary<int, int>();
                    for (int i = 0; i < bytes.Length; i += 4)
                    {
                        // Each pair takes 8 bytes. The key is read at i, then i += 4 reads the
                        // value from the next 4 bytes, and the loop step moves i on to the next
                        // key, so 16 bytes give two pairs.
                        dictionary.Add(BitConverter.ToInt32(bytes, i), BitConverter.ToInt32(bytes, i += 4));
                    }
                    return dictionary;
                };

                ConvertToDatabase = obj =>
                {
                    if (obj == null)
                    {
                        return DBNull.Value;
                    }
                    Dictionary<int, int> dictionary = (Dictionary<int, int>)obj;
                    // Sized exactly for 2 ints per entry, since a MemoryStream over a fixed array
                    // can't grow; 3 entries need 24 bytes.
                    var bytes = new byte[4 * dictionary.Count * 2];
                    using (var ms = new MemoryStream(bytes))
                    using (var wr = new BinaryWriter(ms))
                        foreach (var kvp in dictionary)
                        {
                            wr.Write(kvp.Key);
                            wr.Write(kvp.Value);
                        }
                    return bytes;
                };

                // Copying the dictionary is a full copy because its keys and values are ints.
                Clone = obj => obj == null ? null : new Dictionary<int, int>((Dictionary<int, int>)obj);

                return;
            }

            if (DbType == "blob")
            {
                // Any other blob field is stored as binary XML by this DataContractSerializer,
                // created once per field and shared by the delegates below.
                var serliaser = new DataContractSerializer(FieldType);
                ConvertToDatabase = obj =>
                {
                    if (obj == null)
                    {
                        return DBNull.Value;
                    }
                    using (var ms = new MemoryStream())
                    {
                        using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(ms))
                        {
                            serliaser.WriteObject(writer, obj);
                        }
                        // ToArray runs after the writer's using block ends, so all of its output
                        // has been flushed into the stream.
                        return ms.ToArray();
                    }
                };

                ConvertFromDatabase = obj =>
                {
                    if (obj == DBNull.Value)
                    {
                        return null;
                    }
                    using (var ms = new MemoryStream((byte[])obj))
                    {
                        using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(ms, XmlDictionaryReaderQuotas.Max))
                        {
                            return serliaser.ReadObject(reader);
                        }
                    }
                };

                if (FieldType == typeof(List<string>))
                {
                    // Strings are immutable, so a new list holding the same strings is a full
                    // copy.
                    Clone = obj => obj == null ? null : new List<string>((List<string>)obj);
                }
                else
                {
                    // Any other type is deep-copied by writing it to memory and reading it back.
                    Clone = obj =>
                     {
                         using (var ms = new MemoryStream())
                         {
                             using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(ms, null, null, false))
                             {
                                 serliaser.WriteObject(writer, obj);
                                 writer.Flush();
                             }
                             // Rewinds the stream so the reader starts at the bytes just written.
                             ms.Seek(0, SeekOrigin.Begin);
                             using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(ms, XmlDictionaryReaderQuotas.Max))
                             {
                                 return serliaser.ReadObject(reader);
                             }
                         }
                     };
                }
                return;
            }
            if (FieldType == typeof(Int32?))
            {
                // Convert.ToInt32 accepts any convertible number the provider returns, e.g. a
                // boxed long 7 becomes int 7; DBNull gives null.
                ConvertFromDatabase = dbValue => dbValue == DBNull.Value ? (Int32?)null : Convert.ToInt32(dbValue);

                ConvertToDatabase = obj => obj == null ? DBNull.Value : obj;

                Clone = obj => obj;
            }
            else if (FieldType == typeof(Int64?))
            {
                ConvertFromDatabase = dbValue => dbValue == DBNull.Value ? (Int64?)null : Convert.ToInt64(dbValue);

                ConvertToDatabase = obj =>
                {
                    if (obj == null)
                    {
                        return DBNull.Value;
                    }
                    Int64? int64 = (Int64?)obj;
                    return int64 == null ? DBNull.Value : (object)int64;
                };

                Clone = obj => obj;
            }
            else
            {
                // Converts to the underlying type of a Nullable<T>, e.g. a stored long 3 for a
                // double? field becomes 3.0.
                ConvertFromDatabase = dbValue => dbValue == DBNull.Value ? null : Convert.ChangeType(dbValue, System.Nullable.GetUnderlyingType(FieldType) ?? FieldType);

                ConvertToDatabase = obj => obj;

                Clone = obj => obj;
            }
        }
        #endregion

        #region IDbFieldSchema Members

        public string Id
        {
            // The column name. The XML attribute name and the UPDATE column come from it too.
            get { return FieldAttributeDecoration.Id; }
        }

        public string DbType { get; private set; }

        public bool Nullable { get; private set; }

        public Type FieldType { get; private set; }
        public IDbFieldAttribute FieldAttributeDecoration { get; protected set; }

        /// <summary>
        /// Set in CreateConverters but publicly settable, so the whole conversion can be replaced
        /// after initialisation.
        /// </summary>
        public Func<object, object> ConvertFromDatabase { get; set; }

        public Func<object, object> ConvertToDatabase { get; set; }

        public Func<object, object> Clone { get; set; }

        public object CloneValue(object item)
        {
            // Reads the current value and copies it with the field's Clone delegate, so the depth
            // of the copy follows the type rules in CreateConverters.
            return Clone(GetValue(item));
        }
        public void SetValueFromDatabase(object item, object dbValue)
        {

            // Converts the raw database value before storing it through the accessor, so the field
            // receives its CLR type.
            SetAccessor(item, ConvertFromDatabase(dbValue));
        }

        public object GetValueForDatabase(object item)
        {
            return ConvertToDatabase(GetAccessor(item));
        }
        #endregion

        #region XML
        void CreateXmlHelpers()
        {
            // Matches the attribute named Id or its lower-case form, e.g. Id Name matches @Name or
            // @name. It is compiled once and shared by every load delegate.
            XPathExpression attSelect = XPathExpression.Compile($"@{Id}| @{Id.ToLowerInvariant()}");

            // Custom fields write and read nothing here.
            if (FieldAttributeDecoration.XmlSerializer != null && FieldAttributeDecoration.XmlSerializer == DbXmlSerialiser.Custom)
            {
                SaveValueToXml = (writer, value) => { };
                LoadValueFromXml = (node, target, reporter) => { };
            }
            else if (FieldType == typeof(int))
            {
                SaveValueToXml = (writer, value) => writer.WriteAttributeString(Id, value.ToString());
                LoadValueFromXml = (node, target, loadReporter) =>
                {
                    XPathNavigator idNode = node.SelectSingleNode(attSelect);
                    // An absent attribute leaves the field unchanged. An unparsable one also
                    // leaves it, but reports a warning naming the object, its key and the field.
                    if (idNode != null)
                    {
                        if (int.TryParse(idNode.Value, out int result))
                        {
                            SetValue(target, result);
                        }
                        else
                        {
                            loadReporter.PropertyNotLoadedWarning(new LoadReporterEntry(target.XmlNodeName, target.GetKey(), Id));
                        }
                    }
                };
            }

            else if (FieldType == typeof(long))
            {
                SaveValueToXml = (writer, value) => writer.WriteAttributeString(Id, value.ToString());
                LoadValueFromXml = (node, target, loadReporter) =>
                {
                    XPathNavigator idNode = node.SelectSingleNode(attSelect);
                    if (idNode != null)
                    {
                        if (long.TryParse(idNode.Value, out long result))
                        {
                            SetValue(target, result);
                        }
                        else
                        {
                            loadReporter.PropertyNotLoadedWarning(new LoadReporterEntry(target.XmlNodeName, target.GetKey(), Id));
                        }
                    }
                };
            }

            else if (FieldType == typeof(int?))
            {
                // A null value is written as the text null.
                SaveValueToXml = (writer, value) => writer.WriteAttributeString(Id, value == null ? "null" : value.ToString());
                LoadValueFromXml = (node, target, loadReporter) =>
                {
                    XPathNavigator idNode = node.SelectSingleNode(attSelect);
                    if (idNode != null)
                    {
                        int? result = null;
                        // An empty attribute loads as null; other text must parse as an int, or
                        // the field is left unchanged with a warning.
                        if (idNode.Value != string.Empty)
                        {
                            if (int.TryParse(idNode.Value, out int intResult))
                            {
                                result = intResult;
                            }
                            else
                            {
                                loadReporter.PropertyNotLoadedWarning(new LoadReporterEntry(target.XmlNodeName, target.GetKey(), Id));
                                return;
                            }
                        }
                        SetValue(target, result);
                    }
                };
            }
            else if (FieldType == typeof(bool))
            {
                SaveValueToXml = (writer, value) => writer.WriteAttributeString(Id, value.ToString());
                LoadValueFromXml = (node, target, loadReporter) =>
                {
                    XPathNavigator idNode = node.SelectSingleNode(attSelect);
                    if (idNode != null)
                    {
                        if (bool.TryParse(idNode.Value, out bool result))
                        {
                            SetValue(target, result);
                        }
                        else
                        {
                            loadReporter.PropertyNotLoadedWarning(new LoadReporterEntry(target.XmlNodeName, target.GetKey(), Id));
                        }
                    }
                };
            }
            else if (FieldType == typeof(string))
            {
                SaveValueToXml = (writer, value) =>
                {
                    // Null strings write no attribute, so a later load keeps the field's current
                    // value.
                    if (value != null)
                    {
                        writer.WriteAttributeString(Id, value.ToString());
                    }
                };
                LoadValueFromXml = (node, target, loadReporter) =>
                {
                    XPathNavigator idNode = node.SelectSingleNode(attSelect);
                    if (idNode != null)
                    {
                        SetValue(target, idNode.Value);
                    }
                };
            }

            else if (FieldType == typeof(float))
            {
                // Invariant culture keeps the decimal point fixed, so 1.5 is written and read the
                // same under any locale.
                SaveValueToXml = (writer, value) => writer.WriteAttributeString(Id, ((float)value).ToString(CultureInfo.InvariantCulture));
                LoadValueFromXml = (node, target, loadReporter) =>
                {
                    XPathNavigator idNode = node.SelectSingleNode(attSelect);
                    if (idNode != null)
                    {
                        if (float.TryParse(idNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out float result))
                        {
                            SetValue(target, result);
                        }
                        else
                        {
                            loadReporter.PropertyNotLoadedWarning(new LoadReporterEntry(target.XmlNodeName, target.GetKey(), Id));
                        }
                    }
                };
            }
            else if (FieldType == typeof(double))
            {
                SaveValueToXml = (writer, value) => writer.WriteAttributeString(Id, ((double)value).ToString(CultureInfo.InvariantCulture));
                LoadValueFromXml = (node, target, loadReporter) =>
                {
                    XPathNavigator idNode = node.SelectSingleNode(attSelect);
                    if (idNode != null)
                    {
                        if (double.TryParse(idNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
                        {
                            SetValue(target, result);
                        }
                        else
                        {
                            loadReporter.PropertyNotLoadedWarning(new LoadReporterEntry(target.XmlNodeName, target.GetKey(), Id));
                        }
                    }
                };
            }
            else if (FieldType.IsEnum)
            {
                SaveValueToXml = (writer, value) => writer.WriteAttributeString(Id, value.ToString());
                LoadValueFromXml = (node, target, loadReporter) =>
                {
                    XPathNavigator idNode = node.SelectSingleNode(attSelect);
                    if (idNode != null)
                    {
                        try
                        {
                            // Parsing ignores case and accepts member names or numeric text. An
                            // invalid value throws ArgumentException, which is reported below.
                            SetValue(target, Enum.Parse(FieldType, idNode.Value, true));
                        }
                        catch (ArgumentException)
                        {
                            //Enum value invalid
                            loadReporter.PropertyNotLoadedWarning(new LoadReporterEntry(target.XmlNodeName, target.GetKey(), Id));
                        }
                    }
                };
            }
            else if (FieldType == typeof(Guid))
            {
                SaveValueToXml = (writer, value) => writer.WriteAttributeString(Id, ((Guid)value).ToString());
                LoadValueFromXml = (node, target, loadReporter) =>
                {
                    XPathNavigator idNode = node.SelectSingleNode(attSelect);
                    if (idNode != null)
                    {
                        if (Guid.TryParse(idNode.Value, out Guid result))
                        {
                            SetValue(target, result);
                        }
                        else
                        {
                            loadReporter.PropertyNotLoadedWarning(new LoadReporterEntry(target.XmlNodeName, target.GetKey(), Id));
                        }
                    }
                };
            }
            else if (DbXmlSerialiser.TryGetConverter(FieldType, out IDbXmlSerialiser registeredSerialiser))
            {
                UseIDbXmlSerialiser(registeredSerialiser, attSelect);
            }
            else if (FieldAttributeDecoration.XmlSerializer != null)
            {
                var serialiser = (IDbXmlSerialiser)Activator.CreateInstance(FieldAttributeDecoration.XmlSerializer);
                UseIDbXmlSerialiser(serialiser, attSelect);
            }
            else
            {
                // Thrown during Initialise, so a field with no XML handling fails as soon as its
                // schema is built.
                throw new NotImplementedException($"No default XML serialisation for property {Id} of type {FieldType} and none specified. You need to either mark the class attribute SupportsXmlSerialization = false or register a DbXmlSerialiser or set the property to XmlSerializer = typeof(CustomXmlSerialiser)");
            }
        }

        void UseIDbXmlSerialiser(IDbXmlSerialiser serialiser, XPathExpression attSelect)
        {
            SaveValueToXml = (writer, value) => writer.WriteAttributeString(Id, serialiser.ToString(value));
            LoadValueFromXml = (node, target, loadReporter) =>
            {
                XPathNavigator idNode = node.SelectSingleNode(attSelect);
                if (idNode != null)
                {
                    // Unlike the built-in cases, a failed parse is dropped without a warning.
                    if (serialiser.TryParse(idNode.Value, out var convertedValue))
                    {
                        SetValue(target, convertedValue);
                    }
                }
            };
        }

        public virtual void Save(XmlWriter writer, object dbObject)
        {
            // Writes the current value through the delegate chosen in CreateXmlHelpers, or throws
            // when the class has no XML support.
            SaveValueToXml(writer, GetValue(dbObject));
        }

        public void Load(XPathNavigator node, IDbObject target, ILoadReporter loadReporter)
        {
            LoadValueFromXml(node, target, loadReporter);
        }
        #endregion

        #region DbUpdate Command
        public UpdateCommand GetUpdateCommand(DbObject dbObject, object newValue)
        {
            // The first call builds the command from the object's key properties, sets this
            // field's column, and caches it.
            if (cachedUpdate == null)
            {
                var newUpdateCommand = new UpdateCommand((IDbObject)dbObject);
                newUpdateCommand.Value(Id, ConvertToDatabase(newValue));
                cachedUpdate = newUpdateCommand;
                return newUpdateCommand;
            }
            else
            {
                // Later calls reuse the cached SQL text with this object's keys and value, so the
                // commands compare equal in CanMerge and can be batched.
                return cachedUpdate.Clone(dbObject, ConvertToDatabase(newValue));
            }
        }
        #endregion
    }
}
