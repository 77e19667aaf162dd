/*
 * Turns a timeline track's state info into bindable rows of playback triggers plus a separate
 * collection of all other trigger types, for a touch timeline view. Fill attaches the state info,
 * copies mute, lock and view mode, then lays out the triggers. Later Updated events from the state
 * info rerun the same two sync steps on the dispatcher captured at construction. Playback groups
 * go into rows according to ViewMode: one row per referenced playback handle, a packed layout
 * where playbacks that don't overlap share a row, or a single row. TriggerViewModelLookup is
 * cleared and rebuilt on every trigger sync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
	public class TimelineTrackViewModel : ViewModelBase
	{
		private ObservableCollection<TimelineTrackRowViewModel> rows = new ObservableCollection<TimelineTrackRowViewModel>();
		public ObservableCollection<TimelineTrackRowViewModel> Rows
		{
			get { return this.rows; }
			set
			{
				if (this.rows != value)
				{
					this.rows = value;
					this.OnPropertyChanged("Rows");
				}
			}
		}

		private ObservableCollection<TimelineTriggerGroupViewModel> triggers = new ObservableCollection<TimelineTriggerGroupViewModel>();
		public ObservableCollection<TimelineTriggerGroupViewModel> Triggers
		{
			get { return this.triggers; }
			set
			{
				if (this.triggers != value)
				{
					this.triggers = value;
					this.OnPropertyChanged("Triggers");
				}
			}
		}

		/// <summary>
		/// The setter raises no property-change notification, so bindings don't see a new
		/// controller until rows are next synced.
		/// </summary>
		private IconController iconController;
		public IconController IconController
		{
			get { return this.iconController; }
			set { if (this.iconController != value) { this.iconController = value; } }
		}

		/// <summary>
		/// This is a field rather than a property because SyncTriggers passes it by ref to each
		/// row's SyncPlaybacks.
		/// </summary>
		public Dictionary<int, TimelineTriggerGroupViewModel> TriggerViewModelLookup = new Dictionary<int, TimelineTriggerGroupViewModel>();

		private readonly Dispatcher Dispatcher;

		private string legend = string.Empty;

		public string Legend
		{
			get
			{
				return this.legend;
			}
			set
			{
				if (this.legend != value)
				{
					this.legend = value;
					this.OnPropertyChanged("Legend");
				}
			}
		}

		private bool inTriggerCreationMenu;
		public bool InTriggerCreationMenu
		{
			get { return this.inTriggerCreationMenu; }
			set
			{
				if (this.inTriggerCreationMenu != value)
				{
					this.inTriggerCreationMenu = value;
					this.OnPropertyChanged("InTriggerCreationMenu");
				}
			}
		}

		#region Properties

		private bool muted;
		public bool Muted
		{
			get { return this.muted; }
			set
			{
				if (this.muted != value)
				{
					this.muted = value;
					this.OnPropertyChanged("Muted");
				}
			}
		}

		private bool locked;
		public bool Locked
		{
			get { return this.locked; }
			set
			{
				if (this.locked != value)
				{
					this.locked = value;
					this.OnPropertyChanged("Locked");
				}
			}
		}

		private bool selected;
		public bool Selected
		{
			get { return this.selected; }
			set
			{
				if (this.selected != value)
				{
					this.selected = value;
					this.OnPropertyChanged("Selected");
				}
			}
		}

		private bool highlighted;
		public bool Highlighted
		{
			get { return this.highlighted; }
			set
			{
				if (this.highlighted != value)
				{
					this.highlighted = value;
					this.OnPropertyChanged("Highlighted");
				}
			}
		}

		private TimelineTrackViewMode viewMode;
		public TimelineTrackViewMode ViewMode
		{
			get { return this.viewMode; }
			set
			{
				if (this.viewMode != value)
				{
					this.viewMode = value;
					this.OnPropertyChanged("ViewMode");
				}
			}
		}

		private bool topTrack;
		public bool TopTrack
		{
			get { return this.topTrack; }
			set
			{
				if (this.topTrack != value)
				{
					this.topTrack = value;
					this.OnPropertyChanged("TopTrack");
				}
			}
		}

		public TimelineStateInfo TimelineInfo { get; set; }

		public TimelineWheelViews WheelView;
		#endregion

		public TimelineTrackViewModel()
		{
			// Updates arriving from other threads are marshalled to the dispatcher of the thread
			// that constructs this instance.
			this.Dispatcher = Dispatcher.CurrentDispatcher;
		}

		#region Cleanup

		protected override void OnDispose()
		{
			// Setting TrackInfo to null unsubscribes from Updated, so the state info stops calling
			// into the disposed model.
			this.TrackInfo = null;
			this.TriggerViewModelLookup.Clear();
			this.Rows.DisposeAndClear();
			this.Triggers.DisposeAndClear();

			base.OnDispose();
		}
		#endregion

		#region Sync

		private TimelineTrackStateInfo trackInfo;
		public TimelineTrackStateInfo TrackInfo
		{
			get { return this.trackInfo; }
			set
			{
				if (this.trackInfo != value)
				{
					// Unhooking the old info before the swap keeps a replaced info from still
					// triggering syncs and avoids double subscriptions.
					if (this.trackInfo != null)
					{
						this.trackInfo.Updated -= this.TrackInfo_Updated;
					}
					this.trackInfo = value;
					if (this.trackInfo != null)
					{
						this.trackInfo.Updated += this.TrackInfo_Updated;
					}
				}
			}
		}

		private void TrackInfo_Updated(object sender, EventArgs e)
		{
			// On the owning thread the sync runs at once; otherwise BeginInvoke queues it and
			// returns without waiting.
			if (this.Dispatcher.CheckAccess())
			{
				this.OnTrackInfoUpdated();
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action(this.OnTrackInfoUpdated));
			}
		}

		private void OnTrackInfoUpdated()
		{
			this.SyncProperties();
			this.SyncTriggers();
		}

		public void Fill(TimelineTrackStateInfo info, bool topTrack)
		{
			// Assigning TrackInfo also subscribes to Updated. SyncProperties must run before
			// SyncTriggers because the layout switches on the ViewMode it copies.
			this.TrackInfo = info;
			this.SyncProperties();

			this.TopTrack = topTrack;
			this.SyncTriggers();
		}

		public void SyncProperties()
		{
			if (this.TrackInfo != null)
			{
				this.Muted = this.TrackInfo.Muted;
				this.Locked = this.TrackInfo.Locked;
				this.ViewMode = this.TrackInfo.ViewMode;
			}
		}

		/// <summary>
		/// Holds one row entry's occurrence times: End closes the first occurrence and each repeat
		/// is shifted by RepeatOffset plus Duration. For example, end 10s, duration 4s, 2 repeats
		/// and a 1s offset give TrueEnd 10 + 5×2 = 20s.
		/// </summary>
		private class PlaybackTriggerTimes
		{
			public TimeSpan End;
			public TimeSpan Duration;
			public int Repeats;
			public TimeSpan RepeatOffset;
			public TimeSpan TrueEnd;

			public PlaybackTriggerTimes(TimeSpan end, TimeSpan duration, int repeats, TimeSpan repeatOffset)
			{
				this.End = end;
				this.Duration = duration;
				this.Repeats = repeats;
				this.RepeatOffset = repeatOffset;
				this.TrueEnd = end + (repeatOffset + duration).MultiplyBy(repeats);
			}
		}

		/// <summary>
		/// Tests every occurrence of the playback (the first plus Repetitions) against every
		/// occurrence of each row entry. It also prunes the list in place, even when it returns
		/// false. Pruning assumes playbacks arrive in ascending Time order, as SyncTriggers
		/// supplies them.
		/// </summary>
		private bool DoesPlaybackFitOnRow(List<PlaybackTriggerTimes> rowTriggerTimes, TimelineTriggerGroupStateInfo playback)
		{
			int pcur = 0;
			while (pcur < rowTriggerTimes.Count)
			{
				PlaybackTriggerTimes ptt = rowTriggerTimes[pcur];
				// the playback starts after this trigger and all its repeats have ended, so it no longer matters.
				if (playback.Time >= ptt.TrueEnd)
				{
					rowTriggerTimes.RemoveAt(pcur);
					continue;
				}

				for (int pr = 0; pr <= playback.Repetitions; pr++)
				{
					// Occurrence pr is shifted by pr times the offset plus the duration; Time 2s,
					// EndTime 5s and offset 1s put repetition 1 at 6s–9s.
					TimeSpan pso = (playback.RepetitionOffset + playback.EndTime - playback.Time).MultiplyBy(pr);
					TimeSpan pstart = playback.Time + pso;
					TimeSpan pend = playback.EndTime + pso;
					int repBreak = -1;
					TimeSpan newEnd = TimeSpan.Zero;

					for (int r = 0; r <= ptt.Repeats; r++)
					{
						TimeSpan rso = (ptt.RepeatOffset + ptt.Duration).MultiplyBy(r);
						TimeSpan rend = ptt.End + rso;
						TimeSpan rstart = rend - ptt.Duration;
						// if any of the playbacks overlap the trigger, no fit.
						if ((pstart > rstart || pend > rstart) && (pstart < rend || pend < rend))
						{
							// Shared boundaries don't count as overlap: a row occurrence of 4s–8s
							// and a playback occurrence of 8s–10s pass.
							return false;
						}
						// store the first repeat that ends after the playback starts.
						if (repBreak < 0 && rend > playback.Time)
						{
							repBreak = r;
							newEnd = rend;
						}
					}
					// drop the repeats that end before the playback starts.
					if (repBreak > 0)
					{
						// With End 3s, Duration 2s, offset 1s and 3 repeats, occurrences end at 3,
						// 6, 9 and 12s. A playback at 7s gives repBreak 2, so Repeats becomes 1,
						// End becomes 9s and TrueEnd stays 12s.
						ptt.Repeats = ptt.Repeats - repBreak;
						ptt.End = newEnd;
						ptt.TrueEnd = ptt.End + (ptt.RepeatOffset + ptt.Duration).MultiplyBy(ptt.Repeats);
					}
				}
				// The index advances only when nothing was removed, because RemoveAt shifts the
				// next entry into the current slot.
				pcur++;
			}

			return true;
		}

		public void SyncTriggers()
		{
			this.TriggerViewModelLookup.Clear();
			if (this.TrackInfo != null)
			{
				switch (this.ViewMode)
				{
					// The cast assumes every playback-type group references a PlaybackHandle.
					// GroupBy keeps source order inside each group, so each row's playbacks stay
					// sorted by TitanId.
					case TimelineTrackViewMode.Full:
						// Full mode gives each referenced playback handle its own row.
						this.Rows.SyncModels(this.TrackInfo.TriggerGroups
							.Where(g => g.Info.TriggerGroupType == TimelineTriggerTypes.Playback)
							.OrderBy(g => g.TitanId) // sorting the triggers right here so that the code below doesn't have to
							.GroupBy(g => ((PlaybackHandle)g.Info.ReferencedHandle).TitanId),
							(info, model) 
								=> {
									model.TimelineInfo = this.TimelineInfo;
									model.IconController = IconController;
						// LastRow is reset on every synced row so that, after padding, only the
						// final row has it set.
						model.LastRow = false;
							model.WheelView = WheelView;
							model.SyncPlaybacks(this.TrackInfo, info, ref this.TriggerViewModelLookup);
							});
						break;
					case TimelineTrackViewMode.Compact:
						// Greedy first fit: playbacks are taken by start time and each goes to the
						// lowest row where it fits, or else opens a new row. A at 0–4s, B at 2–6s
						// and C at 5–7s give A row 0, B row 1, and C row 0, because A's entry is
						// pruned once C starts.
						Dictionary<int, List<TimelineTriggerGroupHandle>> rowPlaybackLookup = new Dictionary<int, List<TimelineTriggerGroupHandle>>();

						Dictionary<int, List<PlaybackTriggerTimes>> RowTriggers = new Dictionary<int, List<PlaybackTriggerTimes>>();
						foreach (TimelineTriggerGroupHandle tg in this.TrackInfo.TriggerGroups.Where(g => g.Info.TriggerGroupType == TimelineTriggerTypes.Playback).OrderBy(g => g.Info.Time))
						{
							int row = 0;
							while (RowTriggers.ContainsKey(row) && !this.DoesPlaybackFitOnRow(RowTriggers[row], tg.Info)) { row++; }

							if (!RowTriggers.ContainsKey(row))
							{
								RowTriggers[row] = new List<PlaybackTriggerTimes>();
							}
							// The new entry records this playback's own times so later playbacks
							// are checked against it.
							RowTriggers[row].Add(new PlaybackTriggerTimes(tg.Info.EndTime, tg.Info.EndTime - tg.Info.Time, tg.Info.Repetitions, tg.Info.RepetitionOffset));

							if (!rowPlaybackLookup.ContainsKey(row))
							{
								rowPlaybackLookup[row] = new List<TimelineTriggerGroupHandle>();
							}
							rowPlaybackLookup[row].Add(tg);
						}

						this.Rows.SyncModels(rowPlaybackLookup,
							(kvp, model) =>
							{
								model.TimelineInfo = this.TimelineInfo;
								model.IconController = IconController;
								model.LastRow = false;
								model.WheelView = WheelView;
								model.SyncPlaybacks(this.TrackInfo, kvp.Value, ref this.TriggerViewModelLookup);
							});
						break;
					case TimelineTrackViewMode.Collapsed:
						// A constant key puts every playback into one group, so at most one synced
						// row results.
						this.Rows.SyncModels(this.TrackInfo.TriggerGroups
							.Where(g => g.Info.TriggerGroupType == TimelineTriggerTypes.Playback)
							.GroupBy(p => 0),
							(info, model) =>
							{
								model.TimelineInfo = this.TimelineInfo;
								model.IconController = IconController;
								model.LastRow = false;
								model.WheelView = WheelView;
								model.SyncPlaybacks(this.TrackInfo, info, ref this.TriggerViewModelLookup);
							});
						break;
				}

				// Full mode pads to three rows, other modes to one, using blank rows that get no
				// sync. Because the count is at least one, LastOrDefault below always finds a row.
				int minRows = this.ViewMode == TimelineTrackViewMode.Full ? 3 : 1;
				while (this.Rows.Count < minRows)
				{
					this.Rows.Add(new TimelineTrackRowViewModel());
				}
				this.Rows.LastOrDefault().LastRow = true;

				this.Triggers.SyncModels(this.TrackInfo.TriggerGroups.Where(g => g.Info.TriggerGroupType != TimelineTriggerTypes.Playback),
					(info, model) =>
					{
						model.TimelineInfo = this.TimelineInfo;
						model.WheelView = WheelView;
						model.Fill(info, this.TrackInfo.TitanId, this.TrackInfo.ViewMode);
						// Entries are keyed by TitanId, and a later group with the same id
						// overwrites the earlier one.
						this.TriggerViewModelLookup[info.TitanId] = model;
					});
			}
			else
			{
				// Without state info, both collections are disposed and emptied rather than
				// padded.
				this.Rows.DisposeAndClear();
				this.Triggers.DisposeAndClear();
			}
		}
		#endregion
	}
}
