/*
 * Shows a boolean element property as "on" or "off". A converter lets bindings test whether an
 * item is this kind of view model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Weltezo.Screens.Touch.Controls;
using Microsoft.Practices.Prism.Commands;
using Console = System.Console;
using Key = System.Windows.Input.Key;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	class ElementOnOffPropertyViewModel : ElementPropertyViewModel<bool>
	{
		public ElementOnOffPropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
			: base(properties)
		{
			// `First` throws `InvalidOperationException` when no containers are supplied.
			Property = properties.First().Id;
		}

		public string Property { get; set; }

		public override bool Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				base.Value = value;
			}
		}

		protected override void OnValueChanged()
		{
			// The text is set before the base handler runs, so anything the base does on change
			// already sees it.
			DisplayValue = Value == true ? "on" : "off";
			base.OnValueChanged();
		}

		protected override void WriteBackDifference(bool oldValue, bool newValue)
		{
			// Boolean values are never written back as differences.
			throw new NotSupportedException();
		}
	}

	public class IsOnOffElementConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			// Returns true for this view model type and false for anything else, including null.
			return value is ElementOnOffPropertyViewModel;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
								  System.Globalization.CultureInfo culture)
		{
			throw new Exception("Can't convert back");
		}

		#endregion
	}
}
