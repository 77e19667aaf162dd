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
            base.OnSourceElementChanged();

            // Casting to object makes this a plain reference check; with no source, Name keeps its
            // previous value.
            if ((object)this.Source != null)
            {
                this.Name = this.Source.TypeId.PascalCaseToNatural();
            }
        }
    }
}
