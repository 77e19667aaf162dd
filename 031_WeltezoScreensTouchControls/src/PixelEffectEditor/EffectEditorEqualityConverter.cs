/*
 * A multi-binding converter that treats boolean inputs as gates: any false returns FalseValue at
 * once. True values are dropped, and every non-boolean value goes on to the base equality
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Weltezo.Screens.Touch.Helper.Converter;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{ 
    public class EffectEditorEqualityConverter : MultiEqualityConverter
    {
        public EffectEditorEqualityConverter()
        {
        }

        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var modified = new List<object>();

            foreach (var value in values)
            {
                // For the inputs {true, "A", "A"}, the true is skipped and the base receives {"A",
                // "A"}.
                if (value is bool)
                {
                    if ((bool)value == false)
                    {
                        return this.FalseValue;
                    }
                }
                else
                {
                    modified.Add(value);
                }

            }

            // If all values were boolean true, the base receives an empty array.
            return base.Convert(modified.ToArray(), targetType, parameter, culture);

        }
    }
}
