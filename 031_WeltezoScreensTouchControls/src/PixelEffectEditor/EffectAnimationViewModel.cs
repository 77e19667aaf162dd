/*
 * View model for an effect's animation element beneath its parent effect element; each time the
 * source element changes, it renames itself from the source's type id converted out of PascalCase.
 */
namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    using Weltezo.General.Utilities;
    using Weltezo.Titan.PixelMapper.Info;

    internal class EffectAnimationViewModel : PixelMapElementViewModel
    {
        public EffectAnimationViewModel(EffectInfoBase source, EffectElementViewModel parent) : base(source, parent)
        {
        }

        protected override void OnSourceElementChanged()
        {
            // The base handler runs first, and the name is set after it.
            base.OnSourceElementChanged();

            // With no source, Name keeps its previous value.
            if (this.Source != null)
            {
                this.Name = this.Source.TypeId.PascalCaseToNatural();
            }
        }
    }
}
