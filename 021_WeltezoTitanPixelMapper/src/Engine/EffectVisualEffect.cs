using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Engine
{
    /// <summary>
    /// A visual effect (a gradient mask) laid over one element; the element tells its visuals
    /// when the effect is bound or its settings change.
    /// </summary>
    internal abstract class EffectVisualEffect : EffectAnimation
    {
        protected EffectElement Element { get; set; }

        public void BindElement(EffectElement element)
        {
            Element = element;
            if (Element != null)
            {
                Element.AddAnimation(this);
            }
        }

        protected override void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnSourcePropertyChanged(e);
            if (Element != null && e != null)
            {
                Element.OnVisualEffectsChanged();
            }
        }
    }

    internal class LinearGradientFillVisualEffect : EffectVisualEffect
    {
    }

    internal class RadialGradientFillVisualEffect : EffectVisualEffect
    {
    }
}
