/*
 * Column header model for the undo history, holding a user name, hardware identifier and device
 * legend; each raises a change notification only when the new value differs.
 */
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.UndoHistory
{
	public class UndoHistoryColumnHeaderViewModel : ViewModelBase
	{
		private string userName;
		private string hardwareId;
		private string deviceLegend;

		public string UserName
		{
			get { return this.userName; }
			set
			{
				if (this.userName != value)
				{
					this.userName = value;
					this.OnPropertyChanged("UserName");
				}
			}
		}

		public string HardwareIdentifier
		{
			get { return this.hardwareId; }
			set
			{
				if (this.hardwareId != value)
				{
					this.hardwareId = value;
					this.OnPropertyChanged("HardwareIdentifier");
				}
			}
		}
		
		public string DeviceLegend
		{
			get { return this.deviceLegend; }
			set
			{
				if (this.deviceLegend != value)
				{
					this.deviceLegend = value;
					this.OnPropertyChanged("DeviceLegend");
				}
			}
		}
	}
}
