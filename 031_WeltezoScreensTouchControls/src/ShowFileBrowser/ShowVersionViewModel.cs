/*
 * Row model for one saved version of a show. Assigning a different Info sets the display name from
 * GetVersionLabel, the version's time stamp and a relative-time text against the current clock.
 * Path, DriveIcon, IsLatest and IsSelected are set from outside and only notify on change.
 */
using Weltezo.Acw.Titan.Show;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using System;
using System.IO;

namespace Weltezo.Screens.Touch.Controls.ShowFileBrowser
{
	public class ShowVersionViewModel : ViewModelBase
	{
		private AcwShowVersionInformation info;
		private bool isSelected;
		private string name;
		private DateTime modifiedTime;
		private string naturalModifiedTime;
		private string path;
		private DriveType icon;
		private bool isLatest;

		public AcwShowVersionInformation Info
		{
			get { return this.info; }
			set
			{
				if (this.info != value)
				{
					this.info = value;
					// Reassigning the same object does not rerun the update.
					this.OnInfoUpdated();
				}
			}
		}

		private void OnInfoUpdated()
		{
			// A null Info keeps the previous display values.
			if (this.Info != null)
			{
				this.Name = GetVersionLabel(this.Info);
				this.ModifiedTime = this.Info.TimeStamp;
				// Fixed at assignment time, so it ages until Info changes.
				this.NaturalModifiedTime = TimeFunctions.GetNaturalLanguageModifiedTime(this.ModifiedTime, DateTime.Now);
			}
		}

		/// <summary>
		/// ShowName "Concert" with Tag "QuickSave" gives "Concert - QuickSave"; a null, empty or
		/// whitespace tag gives just "Concert"; a null info gives an empty string.
		/// </summary>
		internal static string GetVersionLabel(AcwShowVersionInformation info)
		{
			if (info == null)
			{
				return string.Empty;
			}
			if (!string.IsNullOrWhiteSpace(info.Tag))
			{
				return string.Format("{0} - {1}", info.ShowName, info.Tag);
			}
			else
			{
				return info.ShowName;
			}
		}

		public bool IsSelected
		{
			get { return this.isSelected; }
			set
			{
				if (this.isSelected != value)
				{
					this.isSelected = value;
					this.OnPropertyChanged("IsSelected");
				}
			}
		}
		
		public string Name
		{
			get { return this.name; }
			set
			{
				if (this.name != value)
				{
					this.name = value;
					this.OnPropertyChanged("Name");
				}
			}
		}

		public DateTime ModifiedTime
		{
			get { return this.modifiedTime; }
			set
			{
				if (this.modifiedTime != value)
				{
					this.modifiedTime = value;
					this.OnPropertyChanged("ModifiedTime");
				}
			}
		}

		public string NaturalModifiedTime
		{
			get { return this.naturalModifiedTime; }
			set
			{
				if (this.naturalModifiedTime != value)
				{
					this.naturalModifiedTime = value;
					this.OnPropertyChanged("NaturalModifiedTime");
				}
			}
		}
		
		public string Path
		{
			get { return this.path; }
			set
			{
				if (this.path != value)
				{
					this.path = value;
					this.OnPropertyChanged("Path");
				}
			}
		}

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

		public bool IsLatest
		{
			get { return this.isLatest; }
			set
			{
				if (this.isLatest != value)
				{
					this.isLatest = value;
					this.OnPropertyChanged("IsLatest");
				}
			}
		}
	}
}
