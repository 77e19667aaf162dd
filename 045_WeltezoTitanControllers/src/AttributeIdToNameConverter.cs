/*
 * Turns an integer fixture control id into a display name. Ids defined in FixtureControlId use the
 * enum member name, while any other id is asked of the parent FixtureController once and then
 * cached in this converter.
 */
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class AttributeIdToNameConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        private FixtureController parent;
        /// <summary>
        /// Holds names fetched from the parent. Nothing removes entries, so each id is fetched at
        /// most once for the life of this converter.
        /// </summary>
        private Dictionary<int, string> controlNameMap = new Dictionary<int, string>();

        public AttributeIdToNameConverter(FixtureController parent)
        {
            this.parent = parent;
        }

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            string target = string.Empty;

            if (value is int) {
                if (System.Enum.IsDefined(typeof(FixtureControlId), value)) {
                    return ((FixtureControlId)value).ToString();
                } else if (!controlNameMap.TryGetValue((int)value, out target)) {
                    if (parent != null) {
                        target = parent.GetFixtureControlName((int)value);
                        controlNameMap[(int)value] = target;
                    }
                }
            }

            // Non-int input, or an uncached id when there is no parent, gives an empty string.
            return target;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new System.NotSupportedException();
        }
    }
}
