/*
 * Base of all undo records: it holds zone and order and owns one shared DataContractSerializer.
 * Subclasses add themselves as known types through RegisterType, which drops the cached serializer
 * so that the next GetSerializer builds one that includes them. Both steps take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Data.Undo
{
    [DataContract]
    public abstract class UndoOperation
    {
        private static object lockObject = new Object();
        private static DataContractSerializer UndoSerialiser = null;
        /// <summary>
        /// Known types given to the serializer; DBNull is included from the start.
        /// </summary>
        private static HashSet<Type> UndoOperationTypes = new HashSet<Type> { typeof(UndoOperation), typeof(DBNull) };

        [DataMember]
        public virtual UndoZone Zone { get; set; }

        public static void RegisterType(Type type)
        {
            lock (lockObject)
            {
                // Interfaces are skipped without error.
                if (!type.IsInterface)
                {
                    // A type must be marked [Serializable] or [DataContract]; anything else
                    // throws.
                    if (!type.IsSerializable && !Attribute.IsDefined(type, typeof(DataContractAttribute)))
                    {
                        throw new InvalidOperationException("Type must be serializable for undo operation.");
                    }

                    UndoOperationTypes.Add(type);
                    UndoSerialiser = null;
                }
            }
        }

        public static DataContractSerializer GetSerializer()
        {
            lock (lockObject)
            {
                if (UndoSerialiser == null)
                {
                    // Built lazily from the current known types. A type registered later forces a
                    // rebuild, so a serializer obtained earlier does not know that type.
                    UndoSerialiser = new DataContractSerializer(typeof(UndoOperation), UndoOperationTypes);
                }

                return UndoSerialiser;
            }
        }

        /// <summary>
        /// Where the operation goes among the others of its transaction; kept when serialised.
        /// </summary>
        [DataMember]
        public InsertOrder Order { get; set; }
    }
}
