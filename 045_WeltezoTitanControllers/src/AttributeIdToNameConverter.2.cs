/*
 * Turns an integer fixture control id into a display name for a menu property. Ids defined in
 * FixtureControlId yield the enum member name. Other ids are looked up in a per-converter cache
 * and, on a miss, fetched once from the owning FixtureController and then cached. Non-integer
 * values produce an empty string.
 */
using System;
using System.Collections.Generic;

using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    

    public class AttributeIdToNameConverter : MenuPropertyConverter
    {

        private FixtureController parent;

        public AttributeIdToNameConverter(FixtureController parent)
        {
            this.parent = parent;
        }

        Dictionary<int, string> controlNameMap = new Dictionary<int, string>();

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            string result = string.Empty;
            if (value is int)
            {

                if (Enum.IsDefined(typeof(FixtureControlId), value))
                {
                    return ((FixtureControlId)value).ToString();
                }
                
                // On a miss TryGetValue leaves result null, so with no parent the method returns
                // null rather than an empty string.
                if (controlNameMap.TryGetValue((int)value, out result))
                {
                    return result;
                }

                if (parent != null)
                {
                    result = parent.GetFixtureControlName(((int)value));
                    controlNameMap[(Int32)value] = result;
                }

                return result;
            }
            return result;
        }
    }
}
