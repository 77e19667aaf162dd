/*
 * Chooses the preview template by view-model type, first for pixel-map effect previews and then
 * for key-frame shape previews; the first matching test wins, and anything else gets
 * DefaultTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    internal class PreviewModelTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PixelMapTemplate { get; set; }
        public DataTemplate KeyFrameShapeTemplate { get; set; }
        public DataTemplate DefaultTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is PixelMapEffectPreviewViewModel)
            {
                return PixelMapTemplate;
            }

            if (item is KeyFrameShapePreviewViewModel)
            {
                return KeyFrameShapeTemplate;
            }

            return DefaultTemplate;
        }
    }
}
