/*
 * Filter button model for one drive, carrying the DriveType shown as its icon and the
 * AcwPathDeviceKey of the drive path; each raises a notification only when the value differs.
 */
using Weltezo.Acw.Titan.Show;
using System.IO;

namespace Weltezo.Screens.Touch.Controls.ShowFileBrowser
{
	public class DriveFilterViewModel : FilterButtonViewModel
	{
		private DriveType icon;
		private AcwPathDeviceKey drivePathKey;

		public DriveType DriveIcon
		{
			get { return this.icon; }
			set
			{
				if (this.icon != value)
				{
					this.icon = value;
					this.OnPropertyChanged("DriveIcon");
				}
			}
		}
		public AcwPathDeviceKey DrivePathKey
		{
			get { return this.drivePathKey; }
			set
			{
				if (this.drivePathKey != value)
				{
					this.drivePathKey = value;
					this.OnPropertyChanged("DrivePathKey");
				}
			}
		}
	}
}
