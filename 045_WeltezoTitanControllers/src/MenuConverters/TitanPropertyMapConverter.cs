/*
 * Maps one entry of a List<TitanProperty<TProperties>> to and from a menu value. The converter
 * parameter is the enum member name that selects the entry; Convert reads that entry's Value, and
 * ConvertBack writes into the list held by the target parameter's parent and returns that same
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
	public class TitanPropertyMapConverter<TProperties> : MenuPropertyConverter
		where TProperties : IComparable
	{
		/// <summary>
		/// Enum.Parse requires TProperties to be an enum and throws ArgumentException for an
		/// unknown name; First throws InvalidOperationException when no entry has that PropertyId.
		/// </summary>
		protected TitanProperty<TProperties> FindProperty(object value, object parameter)
		{
            var property = (TProperties)Enum.Parse(typeof(TProperties), (string) parameter);
            var properties = value as List<TitanProperty<TProperties>>;

            if (!(value is List<TitanProperty<TProperties>>))
            {
                throw new ArgumentException("The titan property list is not the correct type.");
            }
            return properties.Where((item) => { return item.PropertyId.CompareTo(property) == 0; }).First();
		}

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			return FindProperty(value, parameter).Value;
		}

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
			// The list is changed in place, so the returned object is the same instance the parent
			// already held.
			FindProperty(targetParameter.Parent.Value, parameter).Value = value;
			return targetParameter.Parent.Value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter, out bool valueChanged)
        {
            valueChanged = true; // Always update the bound value.
            return ConvertBack(value, targetParameter, parameter);
        }
	}
}
