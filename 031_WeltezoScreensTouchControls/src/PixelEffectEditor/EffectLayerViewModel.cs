/*
 * Tree node for one layer of an effect, named by its one-based position in the parent effect's
 * Layers, with children rebuilt from the layer's Elements as EffectElementViewModel nodes.
 */
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    class EffectLayerViewModel : EffectElementViewModel
    {
        protected LayerInfo Layer => (LayerInfo)Source;

        public EffectLayerViewModel(LayerInfo layer, EffectViewModel parent)
            : base(layer, parent)
        {
            // A layer that is absent from the parent's list gets IndexOf -1, which yields "Layer
            // 0".
            Name = $"Layer {((EffectInfo) Parent.Source).Layers.IndexOf(layer) + 1}";
        }

        protected override void OnSourceElementChanged()
        {
            // This does not call the base override, so the positional name is never replaced by
            // the source's TypeId.
            SynchroniseChildren();
        }

        protected override void SynchroniseChildren()
        {
            SynchroniseChildren(Layer?.Elements);
        }

        protected override PixelMapElementViewModel CreateViewModel(EffectInfoBase element)
        {
            return new EffectElementViewModel(element, this);
        }
    }
}
