/*
 * Metrics the performance graph can plot: cycle time or update fade time.
 */
namespace Weltezo.Screens.Touch.Controls.GraphView
{
    public enum PerformanceMetric
    {
        CycleTime = 0,
        UpdateFadeTime = 1
    }
}
