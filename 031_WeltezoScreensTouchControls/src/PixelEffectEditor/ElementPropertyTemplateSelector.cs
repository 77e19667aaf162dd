/*
 * Chooses the editor template for an element property row by testing the row view-model's runtime
 * type against a fixed sequence of property view-model types, each paired with its own settable
 * template property; rows of any other type use DefaultTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    class ElementPropertyTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Also returned for null items, since no type test matches null.
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate ColourPickerTemplate { get; set; }
        public DataTemplate RotaterTemplate { get; set; }
        public DataTemplate LogSliderTemplate { get; set; }
        public DataTemplate StringTemplate { get; set; }
        public DataTemplate FontPickerTemplate { get; set; }
        public DataTemplate SpreadMethodTemplate { get; set; }
        public DataTemplate PicturePickerTemplate { get; set; }
        public DataTemplate OnOffTemplate { get; set; }
        public DataTemplate BeatCountTemplate { get; set; }
        public DataTemplate RunOnSubFixturesTemplate { get; set; }
        public DataTemplate FillBehaviourTemplate { get; set; }
        public DataTemplate SourceSurfaceTemplate { get; set; }

        /// <summary>
        /// The first test that matches wins, so the order matters wherever one of these view-model
        /// types derives from another. A template property left unset makes this return null for
        /// its type.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ElementColourPropertyViewModel)
            {
                return ColourPickerTemplate;
            }

            if (item is ElementRotatePropertyViewModel)
            {
                return RotaterTemplate;
            }

            if (item is ElementLogDoublePropertyViewModel)
            {
                return LogSliderTemplate;
            }

            if (item is ElementStringPropertyViewModel)
            {
                return StringTemplate;
            }

            if (item is ElementFontPropertyViewModel)
            {
                return FontPickerTemplate;
            }

            if (item is ElementPicturePropertyViewModel)
            {
                return PicturePickerTemplate;
            }

            if (item is ElementOnOffPropertyViewModel)
            {
                return OnOffTemplate;
            }

            if (item is ElementGradientFillSpreadPropertyViewModel)
            {
                return SpreadMethodTemplate;
            }

            if (item is ElementBeatCountPropertyViewModel)
            {
                return BeatCountTemplate;
            }

            if (item is ElementRunOnSubFixturesPropertyViewModel)
            {
                return RunOnSubFixturesTemplate;
            }

            if (item is ElementFillBehaviourPropertyViewModel)
            {
                return FillBehaviourTemplate;
            }

            if (item is ElementSourceSurfacePropertyViewModel)
            {
                return SourceSurfaceTemplate;
            }

            // Reached by every item that matched none of the twelve type tests above.
            return DefaultTemplate;
        }
    }
}
