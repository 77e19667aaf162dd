/*
 * Wraps one playback cue's state as a bindable row for the stepped playback list. Assigning Info
 * subscribes to that cue's Updated event, and each update or display-mode change rebuilds
 * CueNumber, the Name line and Disabled. LiveCue and NextCue are set from outside and only raise
 * change notifications. Disposing detaches from the cue.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Info;
using System;

namespace Weltezo.Screens.Touch.Controls
{
	public class SteppedItem : ViewModelBase
	{
        private string name = string.Empty;
		private PlaybackCueStateInfo info;
		private float cueNumber;
		private bool liveCue;
		private bool nextCue;
		private bool disabled;
		private bool timeCodeDisplayMode;

		public SteppedItem()
		{
		}

		public PlaybackCueStateInfo Info
		{
			get { return info; }
			// Moves the Updated subscription from the old cue to the new one, then refreshes at
			// once so the row shows the new cue without waiting for its next event.
			set
			{
				if (info != value)
				{
					if (info != null)
					{
						info.Updated -= info_Updated;
					}

					info = value;
					if (info != null)
					{
						info.Updated += info_Updated;
					}

					info_Updated(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Name joins cue number, description and formatted fade time with two spaces between each.
		/// With no cue, the row clears to number 0, an empty name and Disabled true.
		/// </summary>
		void info_Updated(object sender, EventArgs e)
		{
			if (info != null)
			{
				CueNumber = info.Cue.CueNumber;
				Name = string.Format("{0}  {1}  {2}", info.Cue.CueNumber, info.Cue.GetDescription(), SteppedPlaybackWheelDisplay.FormatTime((AcwTimeSpan?)info.Cue.Fade.Value, TimeCodeDisplayMode));
				Disabled = info.Cue.Disabled;
			}
			else
			{
				CueNumber = 0;
				Name = string.Empty;
				Disabled = true;
			}
		}

		public float CueNumber
		{
			get { return cueNumber; }
			protected set
			{
				if (cueNumber != value)
				{
					cueNumber = value;
					OnPropertyChanged("CueNumber");
				}
			}
		}

		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		public bool LiveCue
		{
			get { return liveCue; }
			set
			{
				if (value != liveCue)
				{
					liveCue = value;
					OnPropertyChanged("LiveCue");
				}
			}
		}

		public bool NextCue
		{
			get { return nextCue; }
			set
			{
				if (value != nextCue)
				{
					nextCue = value;
					OnPropertyChanged("NextCue");
				}
			}
		}

		public bool Disabled
		{
			get { return disabled; }
			set
			{
				if (value != disabled)
				{
					disabled = value;
					OnPropertyChanged("Disabled");
				}
			}
		}

		public bool TimeCodeDisplayMode
		{
			get { return timeCodeDisplayMode; }
			// Raises no change notification of its own; the refresh rebuilds Name so the fade time
			// switches format.
			set
			{
				if (timeCodeDisplayMode != value)
				{
					timeCodeDisplayMode = value;
					info_Updated(this, EventArgs.Empty);
				}
			}
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// Clearing Info unsubscribes from the cue's Updated event.
			this.Info = null;
		}

	}
}
