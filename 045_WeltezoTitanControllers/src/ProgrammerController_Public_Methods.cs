/*
 * Connects the programmer controller to its server clients and keeps its client-side state in step
 * with server playback events. When a session connects, it obtains the programmer and cue library
 * clients and a playback events client. The PlaybackEventsClient setter attaches this controller's
 * two change handlers to that events client. Playback changes for the current programmer refresh
 * its info item. Cue changes made by other clients to the presets programmer rebuild the preset
 * level of each fixture in that cue. A kept list of fixture ids lets fixtures that have left the
 * cue be reset to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    public partial class ProgrammerController
    {
        /// <summary>
        /// Gets or sets the playback events client, attaching the playback and cue change handlers
        /// </summary>
        protected override TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> PlaybackEventsClient
        {
            get
            {
                return base.PlaybackEventsClient;
            }
            set
            {
                // The reference check means assigning the same client again does nothing. For a
                // new client, the handlers come off the old client before the base setter replaces
                // it, so each client carries this controller's handlers at most once.
                if (!ReferenceEquals(PlaybackEventsClient, value))
                {
                    if (PlaybackEventsClient != null)
                    {
                        PlaybackEventsClient.CallbackEvents.PlaybackCueChanged -= OnPlaybackCueChanged;
                        PlaybackEventsClient.CallbackEvents.PlaybackChanged -= OnPlaybackChanged;
                    }

                    base.PlaybackEventsClient = value;

                    if (PlaybackEventsClient != null)
                    {
                        PlaybackEventsClient.CallbackEvents.PlaybackCueChanged += OnPlaybackCueChanged;
                        PlaybackEventsClient.CallbackEvents.PlaybackChanged += OnPlaybackChanged;
                    }
                }
            }
        }

        public virtual IProgrammer TitanProgrammers
        {
            get
            {
                // This is null until OnSessionConnected has run and again after
                // OnSessionDisconnected, because both only set or clear the adaptor field.
                return titanProgrammersClient != null ? titanProgrammersClient.Client : null;
            }
        }

		protected override void OnSessionConnected(object sender, EventArgs e)
		{
			titanProgrammersClient = Session.GetClient<IProgrammer>();
			titanCueLibraryClient = Session.GetClient<ICueLibrary>();

			// The first delegate subscribes this client id to add-playback and add-playback-cue
			// requests with an allow-all filter. The second delegate removes those same two
			// subscriptions.
			PlaybackEventsClient = Session.GetClient<IPlaybackEvents, INotifyPlaybackEventsEvents>(
				(c) =>
				{
					c.Subscribe(PlaybackEvents.RequestAddPlayback, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
					c.Subscribe(PlaybackEvents.RequestAddPlaybackCue, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
				},
				(c) =>
				{
					c.UnSubscribe(PlaybackEvents.RequestAddPlayback, Session.ClientId.ClientId);
					c.UnSubscribe(PlaybackEvents.RequestAddPlaybackCue, Session.ClientId.ClientId);
                });
            RefreshProperties();
        }

        protected override void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Clearing the client through the property, rather than the field, detaches both
            // change handlers before the client references are dropped.
            PlaybackEventsClient = null;

            titanCueLibraryClient = null;
            titanProgrammersClient = null;
        }
        
		private void OnPlaybackChanged(object sender, PlaybackChangedEventArgs e)
		{
			try
			{
				var change = e.PlaybackInfo;
				if (change != null && change.Items != null)
				{
					foreach (var info in change.Items)
					{
                        if(info.PlaybackType == AcwPlaybackType.Programmer)
						{
							// Only programmer items for the current programmer's playback refresh
							// an info item. Changes to every other programmer are ignored here.
							if (info.PlaybackId == CurrentProgrammerIds.PlaybackId)
							{
								CreateOrUpdateInfoItemAsync(info.PlaybackId);
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				// A failure ends processing of the remaining items in this change. It is logged as
				// an error and not passed back to the event raiser.
				ExceptionManager.LogException(err, TraceEventType.Error);
			}
		}

		private void OnPlaybackCueChanged(object sender, PlaybackCueChangedEventArgs e)
		{
			try
			{
				var change = e.PlaybackInfo;
				if (change != null && change.Items != null)
				{
					foreach(var info in change.Items)
					{
                        if(info.PlaybackId == this.PresetsProgrammerIds.PlaybackId)
						{
							// Changes made by this same client are skipped. The update is queued
							// through UniqueInvoke, keyed by the cue id.
							if(info.ClientId != Session.ClientId)
							{
                                UniqueInvoke(info.CueId, () =>
                                                             {
                                                                 UpdateFixturesinPresetCue();
                                                             });
                            }
						}
					}
				}
			}
			catch (Exception err)
			{
				ExceptionManager.LogException(err, TraceEventType.Error);
			}
		}


		/// <summary>
		/// Holds the fixture ids found in the preset cue on the previous update, so that fixtures
		/// removed since then can be found.
		/// </summary>
		private List<int> fixturesinPresetCue = new List<int>();

        /// <summary>
        /// Update the preset levels for all fixtures in the preset cue
        /// </summary>
		private void UpdateFixturesinPresetCue()
		{
			lock(fixturesinPresetCue)
			{
				var newFixturesIll = CueLibrary.GetPlaybackCue(PresetsProgrammerIds.PlaybackId, PresetsProgrammerIds.CueId).FixturesInThisCue.Select(loc => loc.Id).ToList();
                var done = new List<int>();
                //For all the fixtures that are in the preset cue sert the preset level 
                //an the new value any clear the old
				foreach (var id in newFixturesIll)
				{
					var control = cueController.Fixtures.GetFixtureHandle(id);
					if (control != null)
					{
                        var fixtureCueInformation = CueLibrary.GetCueControlInformation(PresetsProgrammerIds.CueId, id, 16);
						// PresetLevel takes the scaled live value when the cue has one for this
						// fixture. Otherwise it falls back to 0.
						if (fixtureCueInformation != null && fixtureCueInformation.LiveLevel != null && fixtureCueInformation.LiveLevel.RangeValue != null)
						{
                            control.Info.FixtureInfo.PresetLevel = fixtureCueInformation.LiveLevel.RangeValue.ScaledValue;
						}
						else
						{
							control.Info.FixtureInfo.PresetLevel = 0;
						}

                        done.Add(id);
                        control.Info.OnUpdated();
                        control.Info.OnFaderUpdated(AcwClientId.Empty);
                    }
				}

				// Worked example: previous ids {3, 5, 8} and done ids {5, 8, 9} give {3}, so
				// fixture 3 has its preset level reset to 0.
				var fixturenLongerIn = fixturesinPresetCue.Except(done).ToList();
				foreach (var id in fixturenLongerIn)
				{
					var control = cueController.Fixtures.GetFixtureHandle(id);
					if (control != null)
					{
                        control.Info.FixtureInfo.PresetLevel = 0;
                        control.Info.OnUpdated();
                        control.Info.OnFaderUpdated(AcwClientId.Empty);
                    }
				}
                
				// The full id list from the cue is stored, not just done. A fixture that had no
				// handle this time is therefore compared again on the next update.
				fixturesinPresetCue = newFixturesIll;
			}
		}

        [MenuAction("RefireProgrammer", typeof(Action<AcwProgrammerIdPair>))]
        public void RefireProgrammer(AcwProgrammerIdPair programmer)
        {
            TitanProgrammers.RefireProgrammer(programmer);
        }
    }
}
