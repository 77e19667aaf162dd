using System;

namespace Weltezo.Menus.Converters
{
    /// <summary>
    /// Strongly typed version of MenuPropertyConverter.
    /// Overrides TargetType for fixed type conversions. 
    /// </summary>
    public abstract class MenuPropertyConverter<TTargetType>: MenuPropertyConverter
    {
        /// <summary>
        /// Fixed by the generic argument, whatever value is converted.
        /// </summary>
        public override Type TargetType
        {
            get { return typeof(TTargetType); }
        }
    }
}

namespace Weltezo.Menus.Converters
{
    /// <summary>
    /// Base of the menu property converters: converts a property value for display or a script
    /// (<see cref="Convert"/>) and back (<see cref="ConvertBack(object, ConvertedActionParameter, object)"/>).
    /// </summary>
    public abstract class MenuPropertyConverter : IMenuPropertyConverter
    {
        public string Id { get; set; }

        /// <summary>
        /// The type that Convert gives, or null when it is not fixed.
        /// </summary>
        public virtual Type TargetType
        {
            get { return null; }
        }

        public abstract object Convert(object value, ConvertedActionParameter targetParameter, object parameter);

        public abstract object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter);

        public virtual object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter, out bool valueChanged)
        {
            valueChanged = true;
            return ConvertBack(value, targetParameter, parameter);
        }
    }
}
