using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// A multi-converter that checks whether all property values are true.
    /// </summary>
    public class AllConverter : Converters.IMultiPropertyConverter
    {
        public string Id { get; set; }

        public object Convert(IEnumerable<ActionParameter> values, object parameter)
        {
            // Every value must be a boxed bool, or the cast throws. An empty set gives true.
            return values.All(v => (bool)v.Value);
        }
    }
}
