/*
 * Picks each item's data template by asking the item for its own, so every item must be an
 * AttributeControlViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    class AttributeWindowControlTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return ((AttributeControlViewModel) item).GetTemplate();
        }
    }
}
