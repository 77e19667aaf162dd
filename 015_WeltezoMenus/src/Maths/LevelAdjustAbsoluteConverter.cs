using System;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// Converter for phaser wheels that return an absolute adjustment type.
    /// The converter sets the adjustment to absolute, meaning the final value is sent.
    /// </summary>
    public class LevelAdjustAbsoluteConverter : Converters.MenuPropertyConverter
    {
        #region Public Methods

        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Value must be a boxed float; a double or int throws on unboxing.
            return LevelAdjust.Absolute((float)value);
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
       
            // Returns only the level; the adjustment type is dropped.
            return ((LevelAdjust)value).Level;
        }

        #endregion Public Methods
    }
}
