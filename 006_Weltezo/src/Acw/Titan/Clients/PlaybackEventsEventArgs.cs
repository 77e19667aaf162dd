using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Playbacks.Events;


namespace Weltezo.Acw.Titan.Clients
{
	/// <summary>
	/// Event args for a LivePlayback LiveStateChanged event..
	/// </summary>
	public class LiveStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// These args types only carry the received collection to listeners; they add no logic.
		/// </summary>
		public virtual AcwEventDataCollection<LivePlaybackInformation> LivePlaybackInfo { get; set; }
	}

	/// <summary>
	/// Event args for a Playback PlaybackChanged event..
	/// </summary>
	public class PlaybackChangedEventArgs : EventArgs
	{
		public virtual AcwEventDataCollection<PlaybackEventData> PlaybackInfo { get; set; }
	}

	/// <summary>
	/// Event args for a PlaybackCue PlaybackCueChanged event..
	/// </summary>
	public class PlaybackCueChangedEventArgs : EventArgs
	{
		public virtual AcwEventDataCollection<PlaybackCueEventData> PlaybackInfo { get; set; }
	}

	/// <summary>
	/// Event args for a PlaybackCue PlaybackCuePropertyChanged event..
	/// </summary>
	public class PlaybackCuePropertyChangedEventArgs : EventArgs
	{
		public virtual AcwEventDataCollection<PlaybackCueEventData> PlaybackInfo { get; set; }
	}

	/// <summary>
	/// Event args for a PlaybackCue PlaybackCueFixtureChanged event..
	/// </summary>
	public class PlaybackCueFixtureChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Fixture-change and fixture-order-change args share one data type, so listeners tell them
		/// apart by event, not payload.
		/// </summary>
		public virtual AcwEventDataCollection<PlaybackCueFixtureEventData> PlaybackFixtureInfo { get; set; }
	}

	/// <summary>
	/// Event args for a PlaybackCue PlaybackCueFixtureOrderChanged event..
	/// </summary>
	public class PlaybackCueFixtureOrderChangedEventArgs : EventArgs
	{
		public virtual AcwEventDataCollection<PlaybackCueFixtureEventData> PlaybackFixtureInfo { get; set; }
	}

	/// <summary>
	/// Event args for a PlaybackCue FirePlaybackCueMacros event..
	/// </summary>
	public class FirePlaybackCueMacrosEventArgs : EventArgs
	{
		public virtual AcwEventDataCollection<PlaybackCueMacroLinkEventData> MacroLinks { get; set; }
	}

	/// <summary>
	/// Event args for a PlaybackCollection PlaybackPaletteUpdated event..
	/// </summary>
	public class PlaybackPaletteUpdatedEventArgs : EventArgs
	{
		/// <summary>
		/// Palette updates reuse the cue event data type rather than having their own.
		/// </summary>
		public virtual AcwEventDataCollection<PlaybackCueEventData> PlaybackCueInfo { get; set; }
	}

	/// <summary>
	/// Event args for a MoveInDark MoveInDarkFired event..
	/// </summary>
	public class MoveInDarkFiredEventArgs : EventArgs
	{
		/// <summary>
		/// The payload here is per-cue live playback information, unlike LivePlaybackInfo which is
		/// per playback.
		/// </summary>
		public virtual AcwEventDataCollection<LivePlayBackCueInformation> MoveInDarkInfo { get; set; }
	}
}
