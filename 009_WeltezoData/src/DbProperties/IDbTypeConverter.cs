namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// This inteface is for reflection heavy generic calls within the data system. Please use the strongly typed version
    /// for implementing converters
    /// </summary>
    public interface IDbTypeConverter
    {
        /// <summary>
        /// Converts from database.
        /// </summary>
        /// <param name="dbValue">The db value.</param>
        /// <returns></returns>
        object ConvertFromDatabase(object dbValue);

        /// <summary>
        /// Converts to database.
        /// </summary>
        /// <param name="nativeValue">The native value.</param>
        /// <returns></returns>
        object ConvertToDatabase(object nativeValue);

        /// <summary>
        /// Gets the name of the db field type.
        /// </summary>
        /// <value>The name of the db field type.</value>
        string DbType { get; }
    }
}
