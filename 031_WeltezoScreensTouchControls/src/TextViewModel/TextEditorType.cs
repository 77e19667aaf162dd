/*
 * Value kinds a text editor handles: seconds, percentage, phase angle, integer, double, unknown.
 */
namespace Weltezo.Screens.Touch.Controls.TextViewModel
{
    public enum TextEditorType
    {
        Unknown = 0,
        Seconds = 1,
        Percentage = 2,
        PhaseAngle = 3,
        IntegerValue = 4,
        DoubleValue = 5
    }
}
