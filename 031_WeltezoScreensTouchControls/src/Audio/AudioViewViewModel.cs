/*
 * Presents the audio trigger screen state: a gain model and one model per panel band, kept in step
 * with an AudioController. Setting Audio subscribes to BandsChanged and resyncs at once. Band
 * changes raised on any thread are moved onto the dispatcher captured at construction. There,
 * SyncModels rebuilds PanelBands from BandsInformation under the controller's lock, leaving out
 * entries whose FrequencyBand is 8. AudioEnabled pushes its value to the controller and to every
 * band. Dispose detaches the controller before disposing the gain model and the bands.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Console;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace Weltezo.Screens.Touch.Controls.Audio
{
	class AudioViewViewModel : ViewModelBase
	{
		private bool audioEnabled;
		private AudioController audioController;

		private Dispatcher Dispatcher { get; set; }
		private GainViewModel gainModel = new GainViewModel();
		private ObservableCollection<PanelBandViewModel> panelBands = new ObservableCollection<PanelBandViewModel>();

		public AudioViewViewModel()
		{
			// The constructing thread's dispatcher is the one that applies band updates later, so
			// this model has to be created on the UI thread.
			this.Dispatcher = Dispatcher.CurrentDispatcher;
		}

		public GainViewModel GainModel
		{
			get { return this.gainModel; }
			set
			{
				if (this.gainModel != value)
				{
					this.gainModel = value;
					this.OnPropertyChanged("GainModel");
				}
			}
		}

		public ObservableCollection<PanelBandViewModel> PanelBands
		{
			get { return this.panelBands; }
			set
			{
				if (this.panelBands != value)
				{
					this.panelBands = value;
					this.OnPropertyChanged("PanelBands");
				}
			}
		}

		public bool AudioEnabled
		{
			get { return this.audioEnabled; }
			set
			{
				if (this.audioEnabled != value)
				{
					this.audioEnabled = value;
					// The controller gets the new state first, before the loop below updates each
					// band.
					this.Audio.SetAllAudioTriggersState(this.audioEnabled);

					// Each band whose value actually changes also calls SetBandState through its
					// own OnPropertyChanged, so the controller receives per-band calls as well as
					// the all-triggers call.
					foreach (var band in this.PanelBands)
					{
						band.TriggerEnabled = this.audioEnabled;
					}

					this.OnPropertyChanged("AudioEnabled");
				}
			}
		}

		public AudioController Audio
		{
			get { return this.audioController; }
			set
			{
				if (this.audioController != value)
				{
					if (this.audioController != null)
					{
						// Unhooking the old controller keeps a replaced controller from resyncing
						// this model.
						this.audioController.BandsChanged -= this.OnBandsChanged;
					}

					this.audioController = value;

					if (this.audioController != null)
					{
						this.audioController.BandsChanged += this.OnBandsChanged;
						// Syncs straight away so the bands match the new controller without
						// waiting for its first event; the handler ignores both arguments.
						this.OnBandsChanged(this, null);
					}
				}
			}
		}

		public virtual void SyncProperties()
		{
			foreach (var band in this.PanelBands)
			{
				band.Audio = this.Audio;
			}

			// GainModel gets its controller only here, so gain changes reach the controller only
			// after SyncProperties runs.
			this.GainModel.Audio = this.Audio;
		}

		private void OnBandsChanged(object sender, EventArgs e)
		{
			// On the UI thread the sync runs inline; from any other thread it is queued without
			// waiting.
			if (this.Dispatcher.CheckAccess())
			{
				this.SyncModels();
				return;
			}

			this.Dispatcher.BeginInvoke(new Menus.VoidHandler(this.SyncModels));
		}


		private void SyncModels()
		{
			// A queued sync can run after Audio has been cleared by dispose, so a null controller
			// is skipped.
			if (this.Audio == null)
			{
				return;
			}

			// The lock stays held through the Where enumeration and every copy into a model.
			lock (this.Audio.BandsInformationLock)
			{
				this.PanelBands.SyncModels(
					this.Audio.BandsInformation.Where(info => info.Key.FrequencyBand != 8),
					(info, model) =>
					{
						model.PanelId = info.Key.PanelId;
						model.FrequencyBand = info.Key.FrequencyBand;
						// Audio is assigned before the three settable values below because the
						// band model's OnPropertyChanged calls the controller for those, and
						// assigning it subscribes the model to level and trigger events.
						model.Audio = this.Audio;
						model.Level = info.Value.Level;
						// Copying a changed value here also sends it back to the controller
						// through the band's OnPropertyChanged.
						model.ThresholdLevel = info.Value.ThresholdLevel;
						model.TriggerEnabled = info.Value.TriggerEnabled;
						model.AutoMode = info.Value.AutoMode;
					});
			}
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			// The Audio setter unhooks BandsChanged, which also makes any still-queued sync return
			// early.
			this.Audio = null;
			this.GainModel.Dispose();
			this.PanelBands.DisposeAndClear();
		}
	}
}
