/*
 * Picks a tree item style from the runtime type of the item's view-model, running a fixed sequence
 * of type tests and returning the style property paired with the first match.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    class EffectTreeItemStyleSelector : StyleSelector
    {
        public Style KeyFrameShapeStyle { get; set; }

        public Style KeyFrameLayerStyle { get; set; }

        public Style KeyFrameStyle { get; set; }

        public Style KeyTransitionStyle { get; set; }

        public Style EffectStyle { get; set; }

        public Style LayerStyle { get; set; }

        public Style ElementStyle { get; set; }

        public Style AnimationStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is KeyFrameShapeLayerViewModel)
            {
                return KeyFrameLayerStyle;
            }

            if (item is KeyFrameShapeViewModel)
            {
                return KeyFrameShapeStyle;
            }

            if (item is KeyFrameViewModel)
            {
                return KeyFrameStyle;
            }

            if (item is KeyFrameTransitionViewModel)
            {
                return KeyTransitionStyle;
            }

            // EffectViewModel and EffectLayerViewModel both derive from EffectElementViewModel, so
            // they must be tested before it; moving that test above them would give every effect
            // and layer node ElementStyle.
            if (item is EffectViewModel)
            {
                return EffectStyle;
            }

            if (item is EffectLayerViewModel)
            {
                return LayerStyle;
            }

            if (item is EffectElementViewModel)
            {
                return ElementStyle;
            }

            if (item is EffectAnimationViewModel)
            {
                return AnimationStyle;
            }

            // Items of no listed type, including null, fall back to the base StyleSelector result.
            return base.SelectStyle(item, container);
        }
    }
}
