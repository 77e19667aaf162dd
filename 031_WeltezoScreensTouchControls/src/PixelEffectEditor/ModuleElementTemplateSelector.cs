/*
 * Picks the WPF template for each item in the effect editor tree by its view-model type, testing
 * layer, shape, effect, key frame and effect layer types in that order and falling back to
 * DefaultTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    internal class ModuleElementTemplateSelector : DataTemplateSelector
    {
        public HierarchicalDataTemplate PixelMapModuleTemplate { get; set; }
        public HierarchicalDataTemplate KeyFrameShapeModuleTemplate { get; set; }
        public DataTemplate KeyFrameItemTemplate { get; set; }
        public HierarchicalDataTemplate EffectLayerItemTemplate { get; set; }
        public HierarchicalDataTemplate KeyFrameLayerItemTemplate { get; set; }
        public HierarchicalDataTemplate GenerativeShapeModuleTemplate { get; set; }

        public DataTemplate DefaultTemplate { get; set; }

        /// <summary>
        /// The first matching type test wins, so an item whose class derives from a type tested
        /// earlier gets that earlier template; a template property left unset returns null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is KeyFrameShapeLayerViewModel)
            {
                return KeyFrameLayerItemTemplate;
            }

            if (item is KeyFrameShapeViewModel)
            {
                return KeyFrameShapeModuleTemplate;
            }

            if (item is EffectViewModel)
            {
                return PixelMapModuleTemplate;
            }

            if (item is KeyFrameViewModel)
            {
                return KeyFrameItemTemplate;
            }

            if (item is EffectLayerViewModel)
            {
                return EffectLayerItemTemplate;
            }

            return DefaultTemplate;
        }
    }
}
