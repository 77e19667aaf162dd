/*
 * Scales an element's alpha by the envelope's Multiplier. On binding, a transform is added to the
 * alpha property, and it is recomputed whenever a tick invalidates that property.
 */
using Weltezo.Titan.PixelMapper.Info;
namespace Weltezo.Titan.PixelMapper.Engine
{
	internal class EffectOpacityAnimation : EffectElementPropertyAnimation
	{
		AnimateableMenuProperty<double>.GetValueHandler transform;

		public EffectOpacityAnimation()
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
			Element.AlphaProperty.Transforms.Add(transform);
		}

		protected override void InvalidateProperty()
		{
			Element.AlphaProperty.Invalidate();
		}

	}
}
