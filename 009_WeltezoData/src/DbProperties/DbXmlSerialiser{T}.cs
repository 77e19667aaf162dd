namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// A static methods class to register custom types to convert to and from xml strings
    /// within a <see cref="DbObject"/>
    /// </summary>
    public abstract class DbXmlSerialiser<T> : DbXmlSerialiser, IDbXmlSerialiser
    {
        /// <summary>
        /// The object overloads forward to these typed members; a value of the wrong type throws
        /// InvalidCastException in the cast.
        /// </summary>
        protected abstract string ToString(T value);
        protected abstract bool TryParseValue(string stringValue, out T value);

        public string ToString(object value)
        {
            return ToString((T) value);
        }

        public bool TryParse(string stringValue, out object value)
        {
            // On failure the default of T is still boxed into value.
            var result = TryParseValue(stringValue, out var o);
            value = o;
            return result;
        }
    }
}
