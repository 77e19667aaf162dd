/*
 * Shows the cue list and fade status of whichever playback a stepped playback controller is
 * connected to, as a skinnable touch control. Controller events reload the cue list into AllCues
 * under updateLock and refresh the text properties, and most of those setters post their values to
 * the UI thread. Cue rows are rebuilt on the UI thread: the live and next indexes are taken when
 * the refresh is queued, a window of CuesInView cues starting just before the live cue is chosen,
 * and each row's SteppedItem is matched to its cue. The screen's Properties supply the controller,
 * title, width, time display mode and wheel count.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
	public class SteppedPlaybackWheelDisplay : SkinableScreenControl, INotifyPropertyChanged
	{
		private SteppedPlaybackController controller;

		public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SteppedPlaybackWheelDisplay));
		public static DependencyProperty InfoProperty = DependencyProperty.Register("Info", typeof(string), typeof(SteppedPlaybackWheelDisplay));
		public static DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(string), typeof(SteppedPlaybackWheelDisplay));
		public static readonly DependencyProperty FadeProperty = DependencyProperty.Register("Fade", typeof(string), typeof(SteppedPlaybackWheelDisplay), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty FadeProgressProperty = DependencyProperty.Register("FadeProgress", typeof(double), typeof(SteppedPlaybackWheelDisplay), new PropertyMetadata(0.0));
		public static readonly DependencyProperty CuesProperty = DependencyProperty.Register("Cues", typeof(ObservableCollection<SteppedItem>), typeof(SteppedPlaybackWheelDisplay), new FrameworkPropertyMetadata(null));
		public static readonly DependencyProperty WideProperty = DependencyProperty.Register("Wide", typeof(bool), typeof(SteppedPlaybackWheelDisplay), new UIPropertyMetadata(false));
		public static readonly DependencyProperty ManualProperty = DependencyProperty.Register("Manual", typeof(bool), typeof(SteppedPlaybackWheelDisplay), new UIPropertyMetadata(false));

		/// <summary>
		/// Shared by LoadCues and UpdateCues so AllCues is not replaced or cleared while the
		/// visible rows are being read from it.
		/// </summary>
		private object updateLock = new object();

		/// <summary>
		/// Number of layout columns left visible when the template is applied.
		/// </summary>
		protected int wheelCount = 3;

		private List<PlaybackCueStateInfo> allCues = new List<PlaybackCueStateInfo>();
		/// <summary>
		/// Row count of the visible window; it starts at 6 and is re-measured when the control's
		/// render size changes.
		/// </summary>
		private int cuesInView = 6;

		public SteppedPlaybackWheelDisplay()
		{
			Title = "Connected Playback";
			Cues = new ObservableCollection<SteppedItem>();
		}

		public SteppedPlaybackController Controller
		{
			get { return controller; }
			set
			{
				// Handlers are moved from the old controller to the new one, and the cues and
				// status texts are reloaded even when the new value is null, which empties the
				// list.
				if (value != controller)
				{
					if (controller != null)
					{
						controller.ConnectedPlaybackChanged -= playback_ConnectedChaseChanged;
						controller.ParameterChanged -= playback_ParameterChanged;
						controller.ConnectedPlaybackCueCollectionChanged -= controller_ConnectedPlaybackCueCollectionChanged;
					}
					controller = value;
					if (controller != null)
					{
						controller.ConnectedPlaybackChanged += playback_ConnectedChaseChanged;
						controller.ParameterChanged += playback_ParameterChanged;
						controller.ConnectedPlaybackCueCollectionChanged += controller_ConnectedPlaybackCueCollectionChanged;
					}
					LoadCues();
					UpdateAll();
				}
			}
		}

		private void controller_ConnectedPlaybackCueCollectionChanged(object sender, EventArgs e)
		{
			LoadCues();
			// Only the rows are refreshed here, not the status texts.
			BeginUpdateCues();
		}

		void playback_ParameterChanged(object sender, EventArgs e)
		{
			UpdateAll();
		}

		void playback_ConnectedChaseChanged(object sender, EventArgs e)
		{
			LoadCues();
			UpdateAll();
		}

		/// <summary>
		/// Builds AllCues from the connected playback's cue ids in order, skipping ids with no
		/// state entry. Without a controller or playback info the existing list is cleared in
		/// place.
		/// </summary>
		private void LoadCues()
		{
			lock (updateLock)
			{
				if (Controller != null)
				{
					var info = Controller.ConnectedPlaybackInfo;
					if (info != null && info.PlaybackInfo != null)
					{
						AllCues =
							info.PlaybackInfo.Cues.SelectNotNull(id => info.CuesInfo.GetValueOrDefault(id))
							.ToList();
						return;
					}
				}
				AllCues.Clear();
			}
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			// Each entry is optional, but a present entry whose value has the wrong type makes its
			// cast throw.
			if (Properties != null)
			{
				ActionParameter val;
				if (Properties.TryGetValue("Controller", out val))
				{
					Controller = val.Value as SteppedPlaybackController;
				}
				if (Properties.TryGetValue("Wide", out val))
				{
					Wide = (bool)val.Value;
				}
				if (Properties.TryGetValue("Title", out val))
				{
					Title = (string)val.Value;
				}
				if (Properties.ContainsKey("TimeCodeDisplayMode"))
				{
					TimeCodeDisplayMode = (bool)Properties["TimeCodeDisplayMode"].Value;
				}
				if (Properties.ContainsKey("WheelCount"))
				{
					// Stored only; OnApplyTemplate reads it, so a change after the template is
					// applied does not re-layout the columns.
					WheelCount = (int)Properties["WheelCount"].Value;
				}
			}
		}

		public int WheelCount
		{
			get { return wheelCount; }
			set { wheelCount = value; }
		}

		private bool timeCodeDisplayMode = false;

		public bool TimeCodeDisplayMode
		{
			get { return timeCodeDisplayMode; }
			set
			{
				if (timeCodeDisplayMode != value)
				{
					timeCodeDisplayMode = value;
					UpdateAll();
				}
			}
		}

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            // Like Info, Progress, Fade, FadeProgress and Manual, the value is posted to the UI
            // thread, so this setter can be called from controller event threads, and the getter
            // returns the old value until the queued call runs.
            set { Dispatcher.BeginInvoke((VoidHandler)delegate { SetValue(TitleProperty, value); }); }
        }
        public string Info
        {
            get { return (string)GetValue(InfoProperty); }
            set { Dispatcher.BeginInvoke((VoidHandler)delegate { SetValue(InfoProperty, value); }); }
        }

        public string Progress
        {
            get { return (string)GetValue(ProgressProperty); }
            set { Dispatcher.BeginInvoke((VoidHandler)delegate { SetValue(ProgressProperty, value); }); }
        }

        public string Fade
        {
            get { return (string)GetValue(FadeProperty); }
            set { Dispatcher.BeginInvoke((VoidHandler)delegate { SetValue(FadeProperty, value); }); }
        }

        public double FadeProgress
        {
            get { return (double)GetValue(FadeProgressProperty); }
            set { Dispatcher.BeginInvoke((VoidHandler)delegate { SetValue(FadeProgressProperty, value); }); }
        }

		public List<PlaybackCueStateInfo> AllCues
		{
			get { return allCues; }
			set { allCues = value; }
		}

		public ObservableCollection<SteppedItem> Cues
		{
			get { return (ObservableCollection<SteppedItem>)GetValue(CuesProperty); }
			set { SetValue(CuesProperty, value); }
		}

		private SteppedPlaybackState state;

		public virtual SteppedPlaybackState State
		{
			get { return state; }
			set
			{
				if (state != value)
				{
					state = value;
					NotifyPropertyChanged("State");
				}
			}
		}

		private int cueProgress;

		/// <summary>
		/// Values are clamped to 0–100, so 130 stores 100 and -5 stores 0.
		/// </summary>
		public int CueProgress
		{
			get { return cueProgress; }
			set
			{
				if (cueProgress != value)
				{
					if (value > 100)
					{
						cueProgress = 100;
					}
					else if (value < 0)
					{
						cueProgress = 0;
					}
					else
					{
						cueProgress = value;
					}
					NotifyPropertyChanged("CueProgress");
				}
			}
		}

		public int CuesInView
		{
			get { return cuesInView; }
			set { cuesInView = value; }
		}

		public bool Wide
		{
			get { return (bool)GetValue(WideProperty); }
			set { SetValue(WideProperty, value); }
		}

		public bool Manual
		{
			get { return (bool)GetValue(ManualProperty); }
			set
			{
				Dispatcher.BeginInvoke(
					(VoidHandler)delegate { SetValue(ManualProperty, value); });
			}
		}

		/// <summary>
		/// Controller.CueProgress is scaled by 100 for FadeProgress, so 0.25 becomes 25. Manual is
		/// true only while the live cue state is MixOut.
		/// </summary>
		protected virtual void UpdateAll()
		{
			Info = this.InfoText;
			Progress = this.ProgressText;
			Fade = FadeText;
			FadeProgress = Controller == null ? 0 : Controller.CueProgress * 100;
			Manual = Controller?.ConnectedPlaybackLiveCueState == LiveCueState.MixOut;
			BeginUpdateCues();
		}

		private ListBox cuesListBox;
		public override void OnApplyTemplate()
		{
			try
			{
				base.OnApplyTemplate();
				cuesListBox = Template.FindName("wheelCuesList", this) as ListBox;

				// Columns at or beyond WheelCount collapse to zero width and the rest share space
				// equally; with WheelCount 3 and five columns, columns 0–2 each get a third and
				// 3–4 are hidden.
				var layout = GetTemplateChild("wheelLayout") as Grid;
				if (layout != null)
				{
					foreach (var cd in layout.ColumnDefinitions)
					{
						int index = layout.ColumnDefinitions.IndexOf(cd);
						cd.Width = index >= WheelCount ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
					}
				}
			}
			catch (Exception ex)
			{
				// Template errors are logged and the control keeps running without the found
				// parts.
				Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			// Rows are counted as list height over the first row's height, e.g. 300 / 48 = 6.25
			// rounds to 6. Nothing is measured until a first row exists, and the new count takes
			// effect at the next row refresh.
			if (cuesListBox != null)
			{
				var item = cuesListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
				if (item != null)
				{
					CuesInView = (int)Math.Round(cuesListBox.ActualHeight / item.ActualHeight);
				}
			}
		}

		/// <summary>
		/// The indexes are read now on the calling thread and passed to UpdateCues, which runs
		/// later on the UI thread. Without a controller both are 0.
		/// </summary>
		private void BeginUpdateCues()
		{
			var liveIndex = 0;
			var nextIndex = 0;
			if (Controller != null)
			{
				liveIndex = Controller.LiveStepIndex;
				nextIndex = Controller.NextStepIndex;
			}
			Dispatcher.BeginInvoke((IndexedIntHandler)UpdateCues, liveIndex, nextIndex);
		}

		/// <summary>
		/// Yields CuesInView entries starting at CalculateStartIndex. Positions outside AllCues
		/// yield null, which shows as a blank row. When the live index is valid, the live cue
		/// replaces row 1 if the window starts after it, or the last row if the window ends before
		/// it. For example, 10 cues, live 4 and 6 rows give cues 3–8, while live 0 gives a blank
		/// row then cues 0–4. Without a controller nothing is yielded.
		/// </summary>
		private IEnumerable<PlaybackCueStateInfo> GetVisibleInfo(int liveStepIndex, int nextStepIndex)
		{
			if (Controller != null)
			{
				var startIndex = CalculateStartIndex(CuesInView, nextStepIndex, liveStepIndex);

				for (int visibleIndex = 1, cueIndex = startIndex; visibleIndex <= CuesInView; visibleIndex++, cueIndex++)
				{
					if (liveStepIndex >= 0 && liveStepIndex < AllCues.Count)
					{
						if ((visibleIndex == 1 && liveStepIndex < cueIndex) || (visibleIndex == CuesInView && cueIndex < liveStepIndex))
						{
							yield return AllCues[liveStepIndex];
							continue;
						}
					}

					if (cueIndex < 0 || cueIndex >= AllCues.Count)
					{
						yield return null;
						continue;
					}

					yield return AllCues[cueIndex];
				}
			}
		}

		private void UpdateCues(int liveStepIndex, int nextStepIndex)
		{
			Dispatcher.VerifyAccess();
			lock (updateLock)
			{
				// The visible sequence is lazy, so it is enumerated here inside the lock. Live and
				// Next flags are only changed for rows that have a cue.
				Cues.SyncModels(GetVisibleInfo(liveStepIndex, nextStepIndex), (info, model) =>
				{
					model.Info = info;
					if (info != null && Controller != null)
					{
						model.LiveCue = info.Id == Controller.LiveCue;
						model.NextCue = info.Id == Controller.NextCue;
					}
					model.TimeCodeDisplayMode = this.TimeCodeDisplayMode;
				});
			}
		}

		/// <summary>
		/// Starts one row above the live cue so the previous cue stays visible. Results below -1
		/// are raised to -1, so live -1 and live 0 both start at -1. The available rows and next
		/// index are not used by this version.
		/// </summary>
		protected virtual int CalculateStartIndex(int availableRows, int nextCueIndex, int liveCueIndex)
		{
			var start = liveCueIndex - 1;
			if (start < 0)
			{
				start = -1;
			}

			return start;
		}

		private string InfoText
		{
			get
			{
				if (this.Controller == null)
				{
					return string.Empty;
				}
				// A missing handle and a handle without cue info give the same message.
				var playback = this.Controller.ConnectedPlaybackHandle;
				if (playback == null)
				{
					return "No playback connected";
				}
				var info = playback.Info;

				if (info == null || info.Cues == null)
				{
					return "No playback connected";
				}
				return playback.Description + ", " + info.Cues.Count + " steps";
			}
		}

		private string ProgressText
		{
			get
			{
				if (this.Controller != null)
				{
					var playbackState = string.Empty;
					switch (this.Controller.ConnectedPlaybackState)
					{
						case LivePlaybackStates.Stopped:
							return "Stopped";
						case LivePlaybackStates.Running:
							playbackState = this.Controller.ConnectedPlaybackLiveCueState == LiveCueState.MixOut
															? "Manual"
															: "Paused";
							break;
						case LivePlaybackStates.Fading:
							playbackState = "Fade";
							break;
					}
					// Controller.CueProgress is shown as a whole percentage, e.g. Fading at 0.256
					// gives "Fade 26%". Running gives "Manual" while the live cue mixes out and
					// "Paused" otherwise. Any other state leaves the label empty, giving " 26%".
					return string.Format("{0} {1:0}%", playbackState, (this.Controller.CueProgress * 100.0f));
				}
				return string.Empty;
			}
		}

		private string FadeText
		{
			get
			{
				if (this.Controller != null)
				{
					switch (this.Controller.ConnectedPlaybackState)
					{
						case LivePlaybackStates.Stopped:
							return "Stopped";
						case LivePlaybackStates.Running:
						case LivePlaybackStates.Fading:
							if (TimeCodeDisplayMode)
							{
								// Only argument 1, the remaining fade time run through FormatTime,
								// appears in the output.
								return string.Format("{1:0}",
													 (this.Controller.CueProgress * 100.0f),
													 FormatTime((AcwTimeSpan?)TimeSpan.FromSeconds(this.Controller.CurrentFadeDuration - this.Controller.CurrentFadePosition), TimeCodeDisplayMode),
													 FormatTime((AcwTimeSpan?)TimeSpan.FromSeconds(this.Controller.CurrentFadeDuration), TimeCodeDisplayMode));
							}
							// Remaining time is fade duration minus position in seconds, e.g. 5
							// and 1.5 give "3.50s"; the other arguments are not printed.
							return string.Format("{1:0.00}s",
												 this.Controller.CueProgress * 100.0f,
												 (this.Controller.CurrentFadeDuration - this.Controller.CurrentFadePosition),
												 this.Controller.CurrentFadeDuration);
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// A null time or one whose TimeType is not Time gives an empty string.
		/// </summary>
		public static string FormatTime(AcwTimeSpan? time, bool timecodeMode)
		{
			if (!time.HasValue)
			{
				return string.Empty;
			}
			if (time.Value.TimeType != AcwTimeUsage.Time)
			{
				return string.Empty;
			}
			if (!timecodeMode)
			{
				return time.Value.ToString(true, "s");
			}

			return time.ToString();
		}

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged = null;

		protected virtual void NotifyPropertyChanged(string information)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(information));
			}
		}

		#endregion

		public override void Dispose()
		{
			base.Dispose();
			// Setting Controller to null detaches the controller's event handlers and empties the
			// cue list.
			Controller = null;
		}
	}

}
