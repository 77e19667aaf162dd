/*
 * Pages of the capture settings display: cameras, stage, appearance or show.
 */
namespace Weltezo.Screens.Touch.Controls.CaptureSettingsDisplay
{
    public enum CaptureSettingsViewMode
    {
        Cameras = 0,
        Stage = 1,
        Appearance = 2,
        Show = 3
    }
}
