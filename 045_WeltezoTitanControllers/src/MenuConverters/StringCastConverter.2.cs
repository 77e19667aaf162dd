namespace Weltezo.Titan.Controllers.MenuConverters
{
    using Weltezo.Menus;
    using Weltezo.Menus.Converters;

    /// <summary>
    /// String cast converter.
    /// </summary>
    /// <remarks>
    /// Doesn't do any casting at all it's used to deal with untyped object properties so they can be inserted into
    /// string menu areas.
    /// </remarks>
    public class StringCastConverter : MenuPropertyConverter<string>
    {
        /// <summary>
        /// Passes the value through unchanged, so it is not turned into a string here.
        /// </summary>
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is string)
            {
                return value;
            }
            else
            {
                // A cast that is not a string throws InvalidCastException, except for null, which
                // passes through.
                return (string)value;
            }
        }
    }
}
