using System.Windows.Controls;

namespace Weltezo.General.WpfControlLibrary;

/// <summary>
/// The intensity slider of a SpectrumColourPicker template. It runs over the HSI intensity range,
/// 0 to 1, and its ValueChanged sets the picker's intensity.
/// </summary>
public class IntensityBar : Slider
{
    public IntensityBar()
    {
        Minimum = 0.0;
        Maximum = 1.0;
    }
}
