/*
 * Shows the run-on-sub-fixtures mode as readable text. Difference write-back is rejected, because
 * the modes are discrete.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	internal class ElementRunOnSubFixturesPropertyViewModel : ElementPropertyViewModel<AcwRunShapeOnSubFixtures>
	{
		public ElementRunOnSubFixturesPropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
			:base(properties)
		{
		}

		protected override void WriteBackDifference(AcwRunShapeOnSubFixtures oldValue, AcwRunShapeOnSubFixtures newValue)
		{
			throw new NotSupportedException();
		}

		protected override void OnValueChanged()
		{
			// Only the three listed modes set text. Any other value leaves `DisplayValue` as it
			// was.
			switch (Value)
			{
				case AcwRunShapeOnSubFixtures.kOff : DisplayValue = "Off"; break;
				case AcwRunShapeOnSubFixtures.kOnGrouped: DisplayValue = "On (Group)"; break;
				case AcwRunShapeOnSubFixtures.kOnLinear : DisplayValue = "On (Linear)"; break;
			}
			base.OnValueChanged();
		}
	}
}
