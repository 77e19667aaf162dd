using System;
using System.ComponentModel;
using System.Globalization;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// Shows DMX integers in the display format chosen in PersonalityHelper.DMXInputType, using the
    /// owning attribute's resolution.
    /// </summary>
    public class ResolutionConverter : TypeConverter
    {
        /// <summary>
        /// Reports whether this object can be converted to another type.
        /// </summary>
        /// <param name="context">The interface providing properties</param>
        /// <param name="destinationType">The type to which to convert</param>
        /// <returns>True if the conversion is supported</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts from an Integer to a string
        /// </summary>
        /// <param name="attribute">The attribute providing the resolution</param>
        /// <param name="value">Integer to convert</param>
        /// <returns>The converted value</returns>
        public static string MakeString(Attribute attribute, object value)
        {
            // The display format is a single global setting, so every attribute uses the same
            // format at once.
            switch (PersonalityHelper.DMXInputType)
            {
                case PersonalityHelper.DMXInputTypes.DecimalAny:
                    return value.ToString();
                case PersonalityHelper.DMXInputTypes.Decimal8:
                    // Decimal8 always shows the 8-bit value. A 16-bit value 0xABCD is shown as
                    // 171, its high byte.
                    return Convert.ToString(ScaleResolution(int.Parse(value.ToString()), attribute.MaxResolution, ResolutionValues._8_Bit));
                case PersonalityHelper.DMXInputTypes.Percentage:
                    if (attribute.MaxResolution == ResolutionValues.None)
                    {
                        value = 0;
                    }
                    else
                    {
                        // The value is divided by the attribute's full-scale value, so 128 of 255
                        // gives about 50.196.
                        value = ((double.Parse(value.ToString()) / attribute.GetMaxDmxValue()) * 100);
                    }
                    // Rounds to one decimal place for each byte of resolution, so an 8-bit value
                    // shows as 50.2%. The double's string is parsed allowing exponent form.
                    value = Math.Round(decimal.Parse(value.ToString(), NumberStyles.Float), (int)attribute.MaxResolution);
                    return Convert.ToString(value) + "%";
                case PersonalityHelper.DMXInputTypes.Hex:
                    // Pads to two hex digits per byte, so a 16-bit value 300 shows as 0x012C.
                    return string.Format("0x{0:X" + (2 * (int)attribute.MaxResolution).ToString() + "}", value);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Converts from a string to an int
        /// </summary>
        /// <param name="function">The function whose attribute provides the resolution</param>
        /// <param name="Value">The string value to convert</param>
        public static int ParseString(Function function, string Value)
        {
            try
            {
                // Adds the function and attribute names to range errors. Other exceptions pass
                // through unchanged.
                return ParseString(function.Parent as Attribute, Value);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new ArgumentOutOfRangeException(string.Format("DMX value out of range for function {0} in attribute {1}. {2}", function.Name, (function.Parent as Attribute).Name, ex.Message), ex);
            }
        }

        /// <summary>
        /// Converts from a string to an int based on the passed attribute
        /// </summary>
        /// <param name="attribute">The attribute providing the resolution</param>
        /// <param name="Value">The string value to convert</param>
        /// <returns>The converted value</returns>
        public static int ParseString(Attribute attribute, string Value)
        {
            switch (PersonalityHelper.DMXInputType)
            {
                case PersonalityHelper.DMXInputTypes.DecimalAny:
                    // Convert.ToInt32 rejects text that is not a number. Scaling from a resolution
                    // to itself only checks the range against the attribute's maximum.
                    Value = Convert.ToInt32(Value).ToString();
                    return ScaleResolution(int.Parse(Value), attribute.MaxResolution, attribute.MaxResolution);
                case PersonalityHelper.DMXInputTypes.Decimal8:
                    Value = Convert.ToInt32(Value).ToString();
                    // Input is read as 8-bit and widened. For example, 171 at 16-bit becomes
                    // 0xABAB.
                    return ScaleResolution(int.Parse(Value), ResolutionValues._8_Bit, attribute.MaxResolution);
                case PersonalityHelper.DMXInputTypes.Percentage:
                    // The percent sign is optional. The value is read using the current culture's
                    // number format.
                    var val = Convert.ToDouble(Value.Replace("%", ""));
                    if ((val < 0) || (val > 100))
                    {
                        throw new ArgumentOutOfRangeException("DMX", "Percentage values must be between 0 and 100.");
                    }
                    else
                    {
                        // Convert.ToInt32 rounds half to even. 50% of 255 is 127.5, which becomes
                        // 128.
                        return Convert.ToInt32(((val / 100) * attribute.GetMaxDmxValue()));
                    }
                case PersonalityHelper.DMXInputTypes.Hex:
                    // The 0x prefix is optional. The value is not checked against the attribute's
                    // range here.
                    Value = Value.Replace("0x", "");
                    return Convert.ToInt32(Value, 16);
                default:
                    // A format that is not listed parses to 0 rather than throwing.
                    return 0;
            }
        }

        /// <summary>
        /// Converts from an int to a string
        /// </summary>
        /// <param name="context">The interface providing properties</param>
        /// <param name="culture">If the text is localized, the right CultureInfo)</param>
        /// <param name="value">Integer to convert</param>
        /// <param name="destinationType">The type to convert to - Must be a string</param>
        /// <returns>The converted value</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (context != null && destinationType == typeof(string))
            {
                // A Function takes its resolution from its parent attribute. Any other instance
                // falls back to the base conversion.
                Attribute tempAttribute = context.Instance as Attribute;
                if (context.Instance is Function)
                {
                    tempAttribute = (context.Instance as Function).Parent as Attribute;
                }
                // Only Attributes and Functions have DMX
                if (tempAttribute != null)
                {
                    return MakeString(tempAttribute, value);
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        /// <summary>
        /// Converts from a string to an int
        /// </summary>
        /// <param name="context">The interface providing properties</param>
        /// <param name="culture">If the text is localized, the right CultureInfo)</param>
        /// <param name="value">The string value to convert</param>
        /// <returns>The converted value</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // value.GetType() throws if value is null.
            if (context != null && value.GetType() == typeof(string))
            {
                Attribute tempAttribute = context.Instance as Attribute;
                if (context.Instance is Function)
                {
                    tempAttribute = (context.Instance as Function).Parent as Attribute;
                }
                // Only Attributes and Functions have DMX
                if (tempAttribute != null)
                {
                    return ParseString(tempAttribute, (value as string));
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Determines whether this instance can convert from the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <returns></returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// \brief Scale the input value to a new resolution
        /// \param Value A decimal value to scale
        /// \param InputResolution The resolution of the input value
        /// \param OutputResolution The resolution the output value should be returned in
        /// \return The scaled int value
        /// </summary>
        public static int ScaleResolution(int Value, ResolutionValues InputResolution, ResolutionValues OutputResolution)
        {
            int retValue = 0;

            //Lets catch invalid DMX values here!
            if ((Value < 0) || (Value > InputResolution.GetMaxDmxValue()))
            {
                throw new ArgumentOutOfRangeException(string.Format("Value out of range. {0} Bit decimal values must be between 0 and {1}.",(int)InputResolution * 8, InputResolution.GetMaxDmxValue()), innerException: null);
            }

            if (OutputResolution == ResolutionValues.None)
            {
                Value = 0;
            }
            else if (InputResolution < OutputResolution)
            {
                // Each step copies the low byte into a new high byte, so full scale stays full
                // scale. For example, 0xFF becomes 0xFFFF and then 0xFFFFFF.
                for (retValue = 1; retValue <= ((int)OutputResolution - (int)InputResolution); retValue++)
                {
                    // Scale up to output resolution
                    Value |= Value << 8;
                }
            }
            else if (InputResolution > OutputResolution)
            {
                // Mask the relevant high bytes
                Value >>= 8 * ((int)InputResolution - (int)OutputResolution);
            }

            return Value;
        }
    }
}
