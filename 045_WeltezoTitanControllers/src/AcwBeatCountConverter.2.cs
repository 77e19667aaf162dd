/*
 * Converts beat count values between what menus store and the text they show. A number or an
 * AcwBeatCount becomes either the beat count's own text or, for a custom count, its count as text,
 * and text is parsed back to a number.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.Menus.Converters;

    /// <summary>
    /// Converter for beat count values.
    /// </summary>
    /// <remarks>
    /// Has value bindings rather than parameter bindings since values for the sources are taken from the 
    /// autodownbeat or another value menu.
    /// </remarks>
    public class AcwBeatCountConverter : MenuPropertyConverter
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            AcwBeatCount acwBeatCount;
            if (value is double)
            {
                double doubleValue = (double)value;
                // Non-positive numbers carry a source rather than a count: -1.0 is truncated to
                // int -1 and cast to AcwBeatCountSource, while 2.5 is passed on as a count.
                if (doubleValue <= 0)
                {
                    acwBeatCount = new AcwBeatCount((AcwBeatCountSource)(int)doubleValue);
                }
                else
                {
                    acwBeatCount = new AcwBeatCount(doubleValue);
                }
            }
            else
            {
                acwBeatCount = (AcwBeatCount)value;
            }

            if (!acwBeatCount.IsCustom)
            {
                return acwBeatCount.ToString();
            }
            else
            {
                return acwBeatCount.Count.ToString();
            }
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is string)
            {
                AcwBeatCount acwBeatCount;
                AcwBeatCount.TryParse((string)value, out acwBeatCount);
                return acwBeatCount.Count;
            }
            else
            {
                // Values that are not text must already be doubles, or the cast throws.
                return (double)value;
            }
        }
    }
}
