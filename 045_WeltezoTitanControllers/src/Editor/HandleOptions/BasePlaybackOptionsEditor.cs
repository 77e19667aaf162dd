/*
 * Base for playback option editors. It listens to both self and child updates of the filtered
 * playback state infos. It writes an option value to every filtered playback through the cue
 * library on the update queue. When that value is the flash-out time on a crossfade memory, it
 * also switches the cue mode to latched.
 */
using Weltezo.General.Utilities;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;

using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
	public abstract class BasePlaybackOptionsEditor<TPlaybackHandle, TPlaybackInfo> : BaseOptionsEditor<TPlaybackHandle, TPlaybackInfo>
		where TPlaybackHandle : PlaybackHandle
		where TPlaybackInfo : PlaybackStateInfo
	{
		protected PlaybackController Playbacks { get; private set; }
		protected ICueLibrary CueLibrary => Playbacks.TitanCueLibrary;

		public BasePlaybackOptionsEditor(PlaybackController playbackController, HandleController handleController) : base(handleController)
		{
			Playbacks = playbackController;
		}

		protected override void AttachUpdateEvents()
		{
			if ( FilteredItems != null )
				foreach ( BasePlaybackStateInfo stateInfo in FilteredItems )
				{
					// Both events route to Info_Updated, so a change to a playback or to one of
					// its children queues a refilter.
					stateInfo.SelfUpdated += Info_Updated;
					stateInfo.ChildUpdated += Info_Updated;
				}
		}

		protected override void DetachUpdateEvents()
		{
			if ( FilteredItems != null )
				foreach ( BasePlaybackStateInfo stateInfo in FilteredItems )
				{
					stateInfo.SelfUpdated -= Info_Updated;
					stateInfo.ChildUpdated -= Info_Updated;
				}
		}

		/// <summary>
		/// The string id is converted by explicit cast to PlaybackProperties. FilteredItems is read
		/// when the queued action runs, not when it is queued, so the value goes to the selection
		/// at that time.
		/// </summary>
		protected void SetPlaybackProperty(string titanPropertyId, MenuProperty panelProperty, object titanValue)
		{
			this.QueueAction(token => {
				foreach ( TPlaybackInfo playbackInfo in FilteredItems )
				{
					PlaybackStateInfo playbackStateInfo = playbackInfo;

					CueLibrary.SetPlaybackPropertyValue(
						token,
						playbackStateInfo.PlaybackInfo.Id,
						new TitanProperty<PlaybackProperties>((PlaybackProperties)titanPropertyId, titanValue));

					// Only FlashOutTime gets this extra step, and only for MemoryStateInfo items
					// whose fader mode is CrossFade.
					if ( titanPropertyId == "FlashOutTime" )
					{
						if ( playbackInfo is MemoryStateInfo info && info.FaderMode == AcwCueMode.CrossFade )
						{
							CueLibrary.SetPlaybackCuePropertyValue(
								token,
								info.PlaybackInfo.Id,
								info.Cue.Id,
								new TitanProperty<PlaybackCueProperties>((PlaybackCueProperties)"Mode", AcwCueMode.Latched) );
						}
					}
				}

				// After the write, every filtered playback holds the same value, so the option is
				// no longer mixed.
				panelProperty.MixedValues = false;
			});
		}
	}
}
