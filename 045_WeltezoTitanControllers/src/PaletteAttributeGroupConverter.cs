/*
 * Shows a palette handle's attribute groups as text, using ToStringWithBlanks with "-", or empty
 * text for anything that is not a PaletteHandle. ConvertBack always yields null.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers
{
    public class PaletteAttributeGroupConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            var palette = value as PaletteHandle;
            return palette != null ? palette.Info.PaletteInfo.AttributeGroups.ToStringWithBlanks("-") : string.Empty;
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            return null;
        }
    }
}
