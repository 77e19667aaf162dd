using System;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// Converter for phaser wheels that return a level match adjustment type.
    /// The parameter gives the level to match against; a negative parameter gives an absolute adjustment instead.
    /// </summary>
    public class LevelAdjustMatchConverter : Converters.MenuPropertyConverter
    {
        #region Public Methods

        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Both parameter and value must be boxed floats.
            float match = (float)parameter;

            if (match < 0)
            {
                return LevelAdjust.Absolute((float)value);
            }
            else
            {
                // The parameter becomes LastLevel and the value becomes the target.
                return LevelAdjust.LevelMatch(match, (float)value);
            }
           
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return ((LevelAdjust)value).Level;
        }

        #endregion Public Methods
    }
}
