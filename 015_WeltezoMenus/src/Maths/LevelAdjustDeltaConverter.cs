using System;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// Converter for phaser wheels that return a delta adjustment type, a increase/decrease. 
    /// The converter sets the converter to a delta, meaning a value is sent not the final value.
    /// </summary>
    public class LevelAdjustDeltaConverter : Converters.MenuPropertyConverter
    {
        #region Public Methods

        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Scaling is always enabled for wheel deltas. Value must be a boxed float.
            return LevelAdjust.Delta((float)value, true);
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
           // A delta yields its step size, not a resulting level.
           return ((LevelAdjust)value).Level;
        }

        #endregion Public Methods
    }
}
