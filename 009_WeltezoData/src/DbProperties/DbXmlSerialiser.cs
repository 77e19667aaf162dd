/*
 * Keeps one process-wide registry that maps a native type to the IDbXmlSerialiser that turns its
 * values into XML strings and back. Every access to the dictionary locks on it, so threads can
 * register and look up at the same time. RegisterConverter fails on a duplicate type, while
 * TryRegisterConverter accepts a repeat only when it uses the same serialiser class.
 * CustomXmlSerialiser is exposed through Custom as a placeholder type, and both of its members
 * throw.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Data.DbProperties
{
    public abstract class DbXmlSerialiser
    {
        /// <summary>
        /// Static, so every subclass of DbXmlSerialiser shares this one map, keyed by the native
        /// type.
        /// </summary>
        private static readonly Dictionary<Type, IDbXmlSerialiser> converters = new Dictionary<Type, IDbXmlSerialiser>();

        public static readonly Type Custom = typeof(CustomXmlSerialiser);


        /// <summary>
        /// Registers the converter.
        /// </summary>
        public static void RegisterConverter<TNative,T>() where T : IDbXmlSerialiser, new()
        {
            RegisterConverter(typeof(TNative),new T()); 
        }

        /// <summary>
        /// A second call with the same T keeps the first instance, and a different T for an already
        /// registered type throws. Calling RegisterConverter while holding the lock works because
        /// C# locks are re-entrant on the same thread.
        /// </summary>
        public static void TryRegisterConverter<TNative, T>() where T : IDbXmlSerialiser, new()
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
                    RegisterConverter(typeof(TNative),new T()); 
                }
            }
        }

        public static void RegisterConverter(Type type, IDbXmlSerialiser converter)
        {
            lock (converters)
            {
                // Dictionary.Add throws ArgumentException when the type is already registered.
                converters.Add(type, converter);
            }
        }

        /// <summary>
        /// Tries the get converter.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="converter">The converter.</param>
        /// <returns></returns>
        public static bool TryGetConverter(Type type, out IDbXmlSerialiser converter)
        {
            lock (converters)
            {
                return converters.TryGetValue(type, out converter);
            }
        }

        /// <summary>
        /// Clears the converter.
        /// </summary>
        public static void ClearConverter<TNative>()
        {
            lock (converters)
            {
                // Removing a type that was never registered does nothing.
                converters.Remove(typeof(TNative));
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

    /*
     * This class will be replaced with a custom one when it is envoked. Declare here for late binding.
     */
    public class CustomXmlSerialiser : IDbXmlSerialiser
    {
        public string ToString(object value)
        {
            throw new NotImplementedException("This shouldn't be called, it is only to be used as a placeholder");
        }

        public bool TryParse(string stringValue, out object value)
        {
            throw new NotImplementedException("This shouldn't be called, it is only to be used as a placeholder");
        }
    }
}
