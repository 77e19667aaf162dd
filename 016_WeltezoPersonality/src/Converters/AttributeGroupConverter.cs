using System.ComponentModel;
using System.Linq;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// An attribute stores its group as a letter and shows it by name; this converts between the
    /// two and lists the names for the grid. A letter or name that is not listed is kept as it is.
    /// </summary>
    public class AttributeGroupConverter : StringConverter
    {
        private static readonly string[,] Groups =
        {
            { "I", "Intensity" },
            { "D", "Dimmer" },
            { "P", "Pan" },
            { "T", "Tilt" },
            { "C", "Colour" },
            { "G", "Gobo" },
            { "B", "Beam" },
            { "E", "Effects" },
            { "S", "Special" },
        };

        public string ConvertFromLetter(string letter)
        {
            for (int i = 0; i < Groups.GetLength(0); i++)
            {
                if (Groups[i, 0] == letter)
                {
                    return Groups[i, 1];
                }
            }
            return letter;
        }

        public static string ConvertToLetter(string name)
        {
            for (int i = 0; i < Groups.GetLength(0); i++)
            {
                if (Groups[i, 1] == name)
                {
                    return Groups[i, 0];
                }
            }
            return name;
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
            return new StandardValuesCollection(Enumerable.Range(0, Groups.GetLength(0)).Select(i => Groups[i, 1]).ToArray());
        }
    }
}
