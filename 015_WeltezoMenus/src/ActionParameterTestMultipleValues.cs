using System;
using System.Collections;
using System.Linq;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    /// <summary>
    /// Sets a property from the items of a selection: to their value when they all agree, else to
    /// the value that marks a mixed selection.
    /// </summary>
    public abstract class ActionParameterTestMultipleValues
    {
        public abstract void TestValuesAndSet(IEnumerable items);
    }

    public class ActionParameterTestMultipleValues<TItem, TValue> : ActionParameterTestMultipleValues
    {
        private readonly ActionParameter property;
        private readonly Func<TItem, TValue> getValue;
        private readonly TValue multipleValues;

        public ActionParameterTestMultipleValues(ActionParameter property, Func<TItem, TValue> getValue, TValue multipleValues)
        {
            this.property = property;
            this.getValue = getValue;
            this.multipleValues = multipleValues;
        }

        /// <summary>
        /// An empty selection leaves the property as it is.
        /// </summary>
        public override void TestValuesAndSet(IEnumerable items)
        {
            var values = items.Cast<TItem>().Select(getValue).ToList();
            if (values.Count == 0)
            {
                return;
            }
            var value = values.All(v => Equals(v, values[0])) ? values[0] : multipleValues;
            property.SetValue(value, MenuPropertyAuthorCredentials.Owner);
        }
    }
}
