/*
 * Names the two shape notifications, one per callback in INotifyShapeEvents.
 */
namespace Weltezo.Acw.Titan.Shapes.Events
{
    public enum ShapeEvents
    {
        ShapeChanged = 1,

        ShapeFixtureChanged = 2,
    }
}
