/*
 * Scales an element's zoom by the envelope's Multiplier. On binding, a transform is added to the
 * zoom property, and it is reapplied whenever a tick invalidates that property.
 */
using Weltezo.Titan.PixelMapper.Info;
namespace Weltezo.Titan.PixelMapper.Engine
{

	internal class EffectZoomAnimation : EffectElementPropertyAnimation
	{
		AnimateableMenuProperty<double>.GetValueHandler transform;

		public EffectZoomAnimation()
			: base()
		{
			transform = delegate(AnimateableMenuProperty<double> source, double mutated)
			{
				return mutated * Multiplier;
			};
		}

		public override void BindElement(EffectElement element)
		{
			base.BindElement(element);
			Element.ZoomProperty.Transforms.Add(transform);
		}

		protected override void InvalidateProperty()
		{
			Element.ZoomProperty.Invalidate();
		}
	}
}
