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
