/*
 * A double property editor with the same rounding, formatting and delta write-back as its base,
 * plus a spawn-rate property id.
 */
using System.Collections.Generic;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	internal class ElementLogDoublePropertyViewModel : ElementDoublePropertyViewModel
	{
		public const string ElementSpawnRatePropertyId = "SpawnRate";

		public ElementLogDoublePropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
			: base(properties)
		{
		}
	}
}
