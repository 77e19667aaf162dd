using System.Windows.Media;
using Weltezo.Acw;

namespace Weltezo.General.WpfControlLibrary;

/// <summary>
/// The console's colours as WPF colours.
/// </summary>
public static class AcwColourExtensions
{
    /// <summary>
    /// The same colour as <see cref="AcwColour.GetArgbValue"/> gives, as a WPF colour.
    /// </summary>
    public static Color ToWpfColour(this AcwColour colour)
    {
        int argb = colour.GetArgbValue();
        return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}
