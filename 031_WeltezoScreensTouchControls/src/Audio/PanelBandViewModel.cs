/*
 * Represents one frequency band on one panel, identified by PanelId and FrequencyBand. Once given
 * an AudioController, it listens to the controller's level and trigger events, which are raised
 * for all bands, and keeps only those matching its own ids. Changes to ThresholdLevel, AutoMode or
 * TriggerEnabled go back to the controller through the OnPropertyChanged override, keyed by a
 * PanelBandKey built from the two ids. PanelId and FrequencyBand raise no notifications, so they
 * should be set before the model is bound or before Audio starts delivering events.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Console.Triggers;

namespace Weltezo.Screens.Touch.Controls.Audio
{
	public class PanelBandViewModel : ViewModelBase
	{
		private int panelId;
		private int frequencyBand;
		private AudioController audioController;
		private float level;
		private float thresholdLevel;
		private bool bandTriggered;
		private bool triggerEnabled;
		private bool autoMode;

		public int PanelId
		{
			get { return this.panelId; }
			set { this.panelId = value; }
		}

		public int FrequencyBand
		{
			get { return this.frequencyBand; }
			set { this.frequencyBand = value; }
		}

		public string BandName
		{
			// FrequencyBand 3 gives "Band 3"; no notification is raised when FrequencyBand
			// changes, so a bound label does not refresh.
			get { return "Band " + this.FrequencyBand.ToString(); }
		}

		public AudioController Audio
		{
			get { return this.audioController; }
			set
			{
				if (this.audioController != value)
				{
					// Detaching first stops events from the old controller updating this band.
					if (this.audioController != null)
					{
						this.audioController.BandLevelChanged -= this.OnBandLevelChanged;
						this.audioController.BandTriggered -= this.OnBandTriggered;
					}
					this.audioController = value;

					if (this.audioController != null)
					{
						this.audioController.BandLevelChanged += this.OnBandLevelChanged;
						this.audioController.BandTriggered += this.OnBandTriggered;
					}
				}
			}
		}

		private void OnBandTriggered(object sender, AudioBandEvent e)
		{
			// Every band model receives each event, so this id check is what keeps other bands'
			// events out.
			if (this.PanelId == e.PanelId && this.FrequencyBand == e.FrequencyBand)
			{
				// Any nonzero level counts as triggered; a level of exactly 0 clears the flag.
				this.BandTriggered = e.Level != 0;
			}
		}

		private void OnBandLevelChanged(object sender, AudioBandEvent e)
		{
			if (this.PanelId == e.PanelId && this.FrequencyBand == e.FrequencyBand)
			{
				this.Level = e.Level;
			}
		}

		public float Level
		{
			get { return this.level; }
			set
			{
				if (this.level != value)
				{
					this.level = value;
					this.OnPropertyChanged("Level");
				}
			}
		}

		public float ThresholdLevel
		{
			get { return this.thresholdLevel; }
			set
			{
				if (this.thresholdLevel != value)
				{
					this.thresholdLevel = value;
					this.OnPropertyChanged("ThresholdLevel");
				}
			}
		}

		public bool BandTriggered
		{
			get { return this.bandTriggered; }
			set
			{
				if (this.bandTriggered != value)
				{
					this.bandTriggered = value;
					this.OnPropertyChanged("BandTriggered");
				}
			}
		}

		public bool TriggerEnabled
		{
			get { return this.triggerEnabled; }
			set
			{
				if (this.triggerEnabled != value)
				{
					this.triggerEnabled = value;
					this.OnPropertyChanged("TriggerEnabled");
				}
			}
		}

		public bool AutoMode
		{
			get { return this.autoMode; }
			set
			{
				if (this.autoMode != value)
				{
					this.autoMode = value;
					this.OnPropertyChanged("AutoMode");
				}
			}
		}

		/// <summary>
		/// Audio is used without a null check, so these three properties must only change after
		/// Audio is set, the order AudioViewViewModel.SyncModels follows.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			if (propertyName == "ThresholdLevel")
			{
				// The key is rebuilt from the current ids on each call.
				this.Audio.SetBandLevel(new PanelBandKey(this.PanelId, this.FrequencyBand), this.ThresholdLevel);
			}
			else if (propertyName == "AutoMode")
			{
				this.Audio.SetBandAutoMode(new PanelBandKey(this.PanelId, this.FrequencyBand), this.AutoMode);
			}
			else if (propertyName == "TriggerEnabled")
			{
				this.Audio.SetBandState(new PanelBandKey(this.PanelId, this.FrequencyBand), this.TriggerEnabled);
			}

			base.OnPropertyChanged(propertyName);
		}
	}
}
