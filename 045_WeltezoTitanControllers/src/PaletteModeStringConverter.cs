/*
 * Names an AcwPaletteMode for display as "Global Palette", "Shared Palette" or "Normal Palette".
 * ConvertBack always returns null.
 */
using System;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public class PaletteModeStringConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            // The is check passes only when the boxed runtime type is AcwPaletteMode. A boxed int
            // with the same number does not pass.
            if (value is AcwPaletteMode) {
                AcwPaletteMode mode = (AcwPaletteMode)value;
                string output = string.Empty;
                // Enum values other than these three give an empty string, as does input that is
                // not an AcwPaletteMode.
                switch (mode) {
                    case AcwPaletteMode.Global:
                        output = "Global Palette";
                        break;
                    case AcwPaletteMode.Shared:
                        output = "Shared Palette";
                        break;
                    case AcwPaletteMode.Normal:
                        output = "Normal Palette";
                        break;
                }
            return output;
            }
            return string.Empty;
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            return null;
        }
    }
}
