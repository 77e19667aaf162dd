/*
 * Row model for one show in the browser, built from an AcwShowInformation. Assigning a different
 * Info copies its name and its latest version's time stamp into bindable properties, and builds a
 * relative modified-time text against the current clock. VersionCount is set separately and
 * becomes the version-count label. When the show has no latest version, the time becomes
 * DateTime.MinValue and both text fields are emptied.
 */
using Weltezo.Acw.Titan.Show;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using System;

namespace Weltezo.Screens.Touch.Controls.ShowFileBrowser
{
	public class ShowFileViewModel : ViewModelBase
	{
		private AcwShowInformation info;
		private bool isSelected;
		private string name;
		private DateTime lastModifiedTime;
		private string naturalModifiedTime;
		private int versionCount;
		private string numberOfVersions;
		
		
		public AcwShowInformation Info
		{
			get { return this.info; }
			set
			{
				if (this.info != value)
				{
					this.info = value;
					// Assigning the same object again does not rerun the update, so the relative
					// time is not refreshed that way.
					this.OnInfoUpdated();
				}
			}
		}

		private void OnInfoUpdated()
		{
			// A null Info leaves the previous name, time and texts in place.
			if (this.Info != null)
			{
				this.Name = this.Info.Name;
				var latest = this.Info.LatestVersion;

				if (latest != null)
				{
					this.LatestVersion = latest.TimeStamp;
					// Computed once against DateTime.Now, so the text ages until Info changes.
					this.NaturalModifiedTime = TimeFunctions.GetNaturalLanguageModifiedTime(this.LatestVersion, DateTime.Now);
				}
				else
				{
					this.LatestVersion = DateTime.MinValue;
					this.NaturalModifiedTime = string.Empty;
					// VersionCount keeps its value, so setting the same count again returns early
					// and does not restore this label.
					this.NumberOfVersions = string.Empty;
				}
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

		public DateTime LatestVersion
		{
			get { return this.lastModifiedTime; }
			set
			{
				if (this.lastModifiedTime != value)
				{
					this.lastModifiedTime = value;
					this.OnPropertyChanged("LatestVersion");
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

		public int VersionCount
		{
			get { return this.versionCount; }
			set
			{
				if (this.versionCount != value)
				{
					this.versionCount = value;
					// 3 gives "(3 versions)"; any value of 1 or less, including 0, gives "(1
					// version)". No VersionCount notification is raised.
					this.NumberOfVersions = this.versionCount > 1 ?
						string.Format("({0} versions)", this.versionCount) : //plural
						"(1 version)"; // singular

				}
			}
		}

		public string NumberOfVersions
		{
			get { return this.numberOfVersions; }
			set
			{
				if (this.numberOfVersions != value)
				{
					this.numberOfVersions = value;
					this.OnPropertyChanged("NumberOfVersions");
				}
			}
		}
	}
}
