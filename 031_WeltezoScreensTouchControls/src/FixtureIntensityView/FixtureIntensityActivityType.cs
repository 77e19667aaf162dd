/*
 * Activity shown on a fixture intensity: equal, going up, going down, shape, block, tracked.
 */
namespace Weltezo.Screens.Touch.Controls.FixtureIntensityView
{
    public enum FixtureIntensityActivityType
    {
        Equal = 0,
        GoingUp = 1,
        GoingDown = 2,
        Shape = 3,
        Block = 4,
        Tracked = 5
    }
}
