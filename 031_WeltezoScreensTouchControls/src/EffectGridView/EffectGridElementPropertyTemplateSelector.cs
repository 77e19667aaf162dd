/*
 * Picks a template for an effect grid property: the string "EffectGroups" gets
 * EffectGroupsTemplate, and every other item, including null or a non-string, gets
 * DefaultTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls.EffectGridView
{
    public class EffectGridElementPropertyTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate EffectGroupsTemplate { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is string str && str == "EffectGroups")
            {
                return EffectGroupsTemplate;
            }

            return DefaultTemplate;
        }

        /// <summary>
        /// Lets callers choose by property id alone; SelectTemplate never reads the container, so
        /// passing null is harmless.
        /// </summary>
        public DataTemplate SelectPropertyTemplate(string propertyId)
        {
            return SelectTemplate(propertyId, null);
        }  
    }
}
