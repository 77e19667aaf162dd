using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Weltezo.General.WpfControlLibrary;

/// <summary>
/// The intensity slider of a SpectrumColourPicker template. It runs over the HSI intensity range,
/// 0 to 1, and its ValueChanged sets the picker's intensity.
/// </summary>
public class IntensityBar : Slider
{
    static IntensityBar()
    {
        RangeBase.MaximumProperty.OverrideMetadata(typeof(IntensityBar), new FrameworkPropertyMetadata(1.0));
    }
}
