/*
 * Master notifications as six events: level and legend changes, speed master property changes,
 * release, general property changes and AB mode change. Each passes its own argument type to
 * handlers.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyMasterEventsEvents {
        event EventHandler<MasterLevelChangedEventArgs> MasterLevelChanged;
        event EventHandler<MasterLegendChangedEventArgs> MasterLegendChanged;
        event EventHandler<SpeedMasterPropertyChangedEventArgs> SpeedMasterPropertyChanged;
        event EventHandler<MasterReleasedEventArgs> MasterReleased;
        event EventHandler<MasterPropertyChangedEventArgs> MasterPropertyChanged;
        event EventHandler<MasterABModeChangeEventArgs> MasterABModeChange;
    }
}
