/*
 * Playback notifications as nine events: live state, playback, cue, cue property, cue fixture and
 * cue fixture order changes, plus FirePlaybackCueMacros, palette updates and MoveInDarkFired. Each
 * has its own argument type, so subscribers pick only the kinds they need.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyPlaybackEventsEvents {
        event EventHandler<LiveStateChangedEventArgs> LiveStateChanged;
        event EventHandler<PlaybackChangedEventArgs> PlaybackChanged;
        event EventHandler<PlaybackCueChangedEventArgs> PlaybackCueChanged;
        event EventHandler<PlaybackCuePropertyChangedEventArgs> PlaybackCuePropertyChanged;
        event EventHandler<PlaybackCueFixtureChangedEventArgs> PlaybackCueFixtureChanged;
        event EventHandler<PlaybackCueFixtureOrderChangedEventArgs> PlaybackCueFixtureOrderChanged;
        event EventHandler<FirePlaybackCueMacrosEventArgs> FirePlaybackCueMacros;
        event EventHandler<PlaybackPaletteUpdatedEventArgs> PlaybackPaletteUpdated;
        event EventHandler<MoveInDarkFiredEventArgs> MoveInDarkFired;
    }
}
