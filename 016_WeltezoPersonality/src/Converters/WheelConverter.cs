using System.ComponentModel;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// The wheels an attribute can sit on: the fixed Dimmer, Pan and Tilt wheels, and the three
    /// wheels of each bank.
    /// </summary>
    public class WheelConverter : StringConverter
    {
        private const string WheelPrefix = "Wheel ";

        private static readonly string[] Wheels = { "Dimmer", "Pan", "Tilt", WheelPrefix + 1, WheelPrefix + 2, WheelPrefix + 3 };

        /// <summary>
        /// The number of a bank wheel: "Wheel 2" gives 2. Any other name gives 0.
        /// </summary>
        public static int ConvertToIndex(string wheel)
        {
            int index;
            if (wheel != null && wheel.StartsWith(WheelPrefix) && int.TryParse(wheel.Substring(WheelPrefix.Length), out index))
            {
                return index;
            }
            return 0;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Wheels);
        }
    }
}
