/*
 * Rotates an element by the envelope's Multiplier. On binding, a transform is added to the
 * rotation property that adds Multiplier degrees and wraps by 360, so 350 plus 20 gives 10; each
 * tick invalidates the property.
 */
using Weltezo.Titan.PixelMapper.Info;
namespace Weltezo.Titan.PixelMapper.Engine
{
	internal class EffectSpinAnimation : EffectElementPropertyAnimation
	{
		AnimateableMenuProperty<double>.GetValueHandler transform;

		public EffectSpinAnimation()
			: base()
		{
			transform = delegate(AnimateableMenuProperty<double> source, double mutated)
			{
				return (mutated + this.Multiplier) % 360.0;
			};
		}

		public override void BindElement(EffectElement element)
		{
			base.BindElement(element);
			Element.RotationProperty.Transforms.Add(transform);
		}

		protected override void InvalidateProperty()
		{
			Element.RotationProperty.Invalidate();
		}
	}
}
