/*
 * Exposes one entry of a List<TitanProperty<TProperties>> as a menu value, chosen by the enum
 * member named in the converter parameter. Convert reads that entry's Value. ConvertBack writes
 * the edited value into the matching entry of the parent parameter's list and returns that same
 * list.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using System.Linq;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class TitanPropertyMapConverter<TProperties> : MenuPropertyConverter where TProperties : IComparable
    {
        protected TitanProperty<TProperties> FindProperty(object value, object parameter)
        {
            // The parameter must be a string naming a member of TProperties, otherwise Enum.Parse
            // throws ArgumentException.
            TProperties t = (TProperties)Enum.Parse(typeof(TProperties), (string)parameter);

            List<TitanProperty<TProperties>> props = value as List<TitanProperty<TProperties>>;
            if (props == null)
            {
                throw new ArgumentException("The titan property list is not the correct type.");
            }

            // First throws InvalidOperationException when no entry has that id, and with duplicate
            // ids the earliest entry wins.
            return props.Where(item => item.PropertyId.CompareTo(t) == 0).First();
        }

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            TitanProperty<TProperties> t = FindProperty(value, parameter);
            return t.Value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            TitanProperty<TProperties> t = FindProperty(targetParameter.Parent.Value, parameter);
            t.Value = value;
            return targetParameter.Parent.Value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter, out bool valueChanged)
        {
            // A change is always reported, since the returned list is the same object before and
            // after the edit.
            valueChanged = true;
            return ConvertBack(value, targetParameter, parameter);
        }
    }
}
