/*
 * Holds the gain level and automatic-gain flag and forwards each change of either to the attached
 * AudioController. Assigning Audio sends nothing by itself; only later changes reach the
 * controller.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Console;

namespace Weltezo.Screens.Touch.Controls.Audio
{
	public class GainViewModel : ViewModelBase
	{
		private AudioController audioController;
		private float gainLevel;
		private bool autoMode;

		public AudioController Audio
		{
			get { return this.audioController; }
			set { this.audioController = value; }
		}


		public float GainLevel
		{
			get { return this.gainLevel; }
			set
			{
				if (this.gainLevel != value)
				{
					this.gainLevel = value;
					this.OnPropertyChanged("GainLevel");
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
					this.OnPropertyChanged("AutoMode");; 
				}
			}
		}

		/// <summary>
		/// Setters return early on equal values, so a controller call happens only on a real change
		/// and only while Audio is non-null.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			if (this.Audio != null)
			{
				if (propertyName == "GainLevel")
				{
					this.Audio.SetGainLevel(this.GainLevel);
				}
				else if (propertyName == "AutoMode")
				{
					this.Audio.SetGainState(this.AutoMode);
				}
			}

			base.OnPropertyChanged(propertyName);
		}
	}
}
