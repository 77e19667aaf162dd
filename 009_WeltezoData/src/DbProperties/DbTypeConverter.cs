using System;
using System.Collections.Generic;
using Weltezo.Data.SqlCommand;

namespace Weltezo.Data.DbProperties
{
    public abstract class DbTypeConverter
    {
        private static readonly Dictionary<Type, IDbTypeConverter> converters = new Dictionary<Type, IDbTypeConverter>();

        /// <summary>
        /// Registers the converter.
        /// </summary>
        public static void RegisterConverter<TNative, T>() where T : IDbTypeConverter, new()
        {
            RegisterConverter(typeof(TNative), new T());
        }

        /// <summary>
        /// Same rules as the XML registry: the same converter type is ignored and a different one
        /// throws.
        /// </summary>
        public static void TryRegisterConverter<TNative, T>() where T : IDbTypeConverter, new()
        {
            lock (converters)
            {
                if (converters.TryGetValue(typeof(TNative), out var existing))
                {
                    if (!(existing is T))
                    {
                        throw new InvalidOperationException(
                            "A different converter is already registered for this type.");
                    }
                }
                else
                {
                    RegisterConverter(typeof(TNative), new T());
                }
            }
        }

        public static void RegisterConverter(Type type, IDbTypeConverter converter)
        {
            lock (converters)
            {
                converters.Add(type, converter);
            }
        }

        /// <summary>
        /// Tries the get converter.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="converter">The converter.</param>
        /// <returns></returns>
        public static bool TryGetConverter(Type type, out IDbTypeConverter converter)
        {
            lock (converters)
            {
                return converters.TryGetValue(type, out converter);
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public static void Clear()
        {
            lock (converters)
            {
                converters.Clear();
            }
        }
    }

    /// <summary>
    /// Base class for a type to db type converter. Derived classes implement the IDBTypeConvert interface
    /// to allow <see cref="DbObject"/> derived objects to save completely non standard types to sqlite database.
    /// </summary>
    /// <typeparam name="TDb">The type of the db</typeparam>
    /// <typeparam name="TNative">The type of the native.</typeparam>
    public abstract class DbTypeConverter<TDb, TNative> : DbTypeConverter, IDbTypeConverter
    {
        /// <summary>
        /// Converts from database.
        /// </summary>
        /// <param name="dbValue">The db value.</param>
        /// <returns></returns>
        public abstract TNative ConvertFromDatabase(TDb dbValue);

        /// <summary>
        /// Converts to database.
        /// </summary>
        /// <param name="nativeValue">The native value.</param>
        /// <returns></returns>
        public abstract TDb ConvertToDatabase(TNative nativeValue);

        /// <summary>
        /// Converts from database.
        /// </summary>
        /// <param name="dbValue">The db value.</param>
        /// <returns></returns>
        public object ConvertFromDatabase(object dbValue)
        {
            // A database null maps to a native null before the typed cast; for a value-type
            // TNative the caller must accept null.
            if (dbValue == DBNull.Value)
            {
                return null;
            }

            return ConvertFromDatabase((TDb) dbValue);
        }

        /// <summary>
        /// Converts to database.
        /// </summary>
        /// <param name="nativeValue">The native value.</param>
        /// <returns></returns>
        public object ConvertToDatabase(object nativeValue)
        {
            // A native null is written as DBNull rather than reaching the typed converter.
            if (nativeValue == null)
            {
                return DBNull.Value;
            }

            return ConvertToDatabase((TNative) nativeValue);
        }

        /// <summary>
        /// Gets the name of the db field type.
        /// </summary>
        /// <value>The name of the db field type.</value>
        public virtual string DbType
        {
            // With no override the column is stored as blob.
            get { return "blob"; }
        }
    }
}
