/*
 * Two shape events: ShapeChanged for a shape itself, ShapeFixtureChanged for its fixtures.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyShapeEventsEvents {
        event EventHandler<ShapeChangedEventArgs> ShapeChanged;
        event EventHandler<ShapeFixtureChangedEventArgs> ShapeFixtureChanged;
    }
}
