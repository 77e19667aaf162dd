/*
 * Edits a numeric element property kept to two decimal places, for use with a wheel. Formatting
 * goes through the menu property's format string when one is set. Changes are sent to the selected
 * elements as a difference from the old value instead of an absolute value.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus.Property;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	internal class ElementDoublePropertyViewModel : ElementPropertyViewModel<double>
	{
		public ElementDoublePropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
			: base(properties)
		{
		}

		public override double Value
		{
			get { return base.Value; }
			set
			{
				// Rounds before storing: 1.2349 becomes 1.23.
				base.Value = Math.Round(value, 2);
			}
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			// Without a format string, "0.##" drops trailing zeros: 1.50 shows as "1.5" and 2
			// shows as "2".
			DisplayValue = string.IsNullOrEmpty(ContextMenuProperty.FormatString)
							   ? Value.ToString("0.##")
			               	: Value.ToString(ContextMenuProperty.FormatString);
		}

		public override bool SupportsWheelAssign
		{
			get
			{
				return true;
			}
		}

		protected override void WriteBackDifference(double oldValue, double newValue)
		{
			// For an old value of 1.25 and a new value of 1.75, every selected element receives
			// the same delta of 0.5.
			var delta = newValue - oldValue;
			foreach (ElementPropertyContainer element in SelectedElements)
			{
				element.WriteBack(new PropertyDelta(delta));
			}
		}

		public override double UserValue
		{
			get
			{
				return base.UserValue;
			}
			set
			{
				// The flag is true only when the current value lies strictly between `MinValue`
				// and `MaxValue`. At exactly `MaxValue` it is false.
				var isWithinRange = this.Value > this.MinValue && this.Value < this.MaxValue;
				SetValue(value, true, isWithinRange);
			}
		}
	}
}
