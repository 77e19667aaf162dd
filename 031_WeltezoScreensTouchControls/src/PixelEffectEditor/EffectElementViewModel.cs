/*
 * Tree node for an effect element: whenever its source is replaced or raises ElementChanged, it
 * takes the source's TypeId as its name and rebuilds its children from the element's Animations,
 * each wrapped as an EffectAnimationViewModel.
 */
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    public class EffectElementViewModel : PixelMapElementViewModel
    {
        /// <summary>
        /// A null Source gives null here; a non-null source that is not an ElementInfo throws on
        /// this cast.
        /// </summary>
        protected ElementInfo Element => (ElementInfo)Source;

        public EffectElementViewModel(EffectInfoBase source, EffectElementViewModel parent)
            : base(source, parent) { }

        protected override void OnSourceElementChanged()
        {
            if (Source != null)
            {
                Name = Source.TypeId;
            }

            base.OnSourceElementChanged();
            SynchroniseChildren();
        }

        protected virtual void SynchroniseChildren()
        {
            SynchroniseChildren(Element?.Animations);
        }

        protected override PixelMapElementViewModel CreateViewModel(EffectInfoBase element)
        {
            return new EffectAnimationViewModel(element, this);
        }

        internal void Update(EffectInfoBase effectInfo)
        {
            Source = effectInfo;
        }
    }
}
