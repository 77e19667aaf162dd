/*
 * A double property editor that shows a run time of zero as "Forever" and formats other values as
 * its base does.
 */
using System.Collections.Generic;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	class ElementRunTimePropertyViewModel : ElementDoublePropertyViewModel
	{
		public ElementRunTimePropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
			: base(properties)
		{
		}

		protected override void OnValueChanged()
		{
			if (Value == 0)
			{
				// Returning early skips the base formatting and the base change handling for a
				// zero value.
				DisplayValue = "Forever";
				return;
			}

			base.OnValueChanged();
		}
	}
}
