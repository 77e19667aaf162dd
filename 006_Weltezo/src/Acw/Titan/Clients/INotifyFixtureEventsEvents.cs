/*
 * Fixture-side notifications as eight events covering macro status, controls, control times,
 * control functions, editor state, and changes to fixtures, groups and swatches. Each event has
 * its own argument type, so subscribers attach per kind of change.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyFixtureEventsEvents {
        event EventHandler<MacroStatusChangedEventArgs> MacroStatusChanged;
        event EventHandler<ControlChangedEventArgs> ControlChanged;
        event EventHandler<ControlTimesChangedEventArgs> ControlTimesChanged;
        event EventHandler<ControlFunctionsChangedEventArgs> ControlFunctionsChanged;
        event EventHandler<EditorStateChangedEventArgs> EditorStateChanged;
        event EventHandler<FixtureChangedEventArgs> FixtureChanged;
        event EventHandler<GroupChangedEventArgs> GroupChanged;
        event EventHandler<SwatchChangedEventArgs> SwatchChanged;
    }
}
