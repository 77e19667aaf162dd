/*
 * Extends the base show browser with a show-type filter, load options and flags for which actions
 * the selected version allows. Selecting a show rebuilds the filter buttons and clears
 * LoadAndImportAvailable. Selecting a version sets that flag when the key is not Empty, records
 * its drive type and enables ImportAvailable for Titan files. A version is listed when it passes
 * the base filters, the type filter and the file-type check. LoadDMXFlag and ForceLoadXMLFlag also
 * fire a named ContextExecutor event carrying the new value.
 */
using Weltezo.Acw.Titan.Show;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using System.Collections.ObjectModel;

namespace Weltezo.Screens.Touch.Controls.ShowFileBrowser
{
	public class ShowFileBrowserViewModel : ShowFileBrowserViewModelBase
	{
		private bool loadDMXFlag;
		private bool developerMode;
		private bool forceLoadXML;

		private bool isLoadAvailable;
		private bool importAvailable;
		private bool loadAndImportAvailable;

		

		#region Filtering
		/// <summary>
		/// Type-filter key that admits every version.
		/// </summary>
		public const string AllTypeKey = "All";
		/// <summary>
		/// Type-filter key that admits every version except those tagged "AutoSave".
		/// </summary>
		public const string UserShowKey = "Manual";

		private ObservableCollection<ShowTypeFilterViewModel> types = new ObservableCollection<ShowTypeFilterViewModel>();
		/// <summary>
		/// Starting on UserShowKey means AutoSave-tagged versions are hidden until another filter
		/// is picked.
		/// </summary>
		private string type = UserShowKey;
		#endregion
		
		private bool loadConfirmMode;

		protected override void OnSelectedSelectedShowChange()
		{
			this.RefreshFilters();
			// Stays false until a version is chosen in the new show.
			this.LoadAndImportAvailable = false;
		}


		protected override void OnSelectedVersionChange(AcwPathDeviceKey value)
		{
			// The base runs first so SelectedVersion already holds the new value when it is read
			// below.
			base.OnSelectedVersionChange(value);
			this.LoadAndImportAvailable = this.SelectedVersion != AcwPathDeviceKey.Empty;

			if (this.LoadAndImportAvailable)
			{
				// With an Empty key the drive lookup is skipped and SelectedVersionDrive keeps its
				// previous value.
				this.SelectedVersionDrive = this.GetDriveTypeFromPath(value);
			}

			var info = this.GetVersionInformation(this.SelectedVersion);
			// Import also needs version information whose FileType is Titan. XML and AutoSave
			// versions leave ImportAvailable false.
			this.ImportAvailable = info != null && this.LoadAndImportAvailable && info.FileType == AcwTitanShowFileType.Titan;

		}



		public bool LoadDMXFlag
		{
			get { return this.loadDMXFlag; }
			set
			{
				if (this.loadDMXFlag != value)
				{
					this.loadDMXFlag = value;
					this.OnPropertyChanged("LoadDMXFlag");
					// Fired after the notification and only on a real change.
					this.ContextExecutor.BeginFireEvent("ShowFileBrowser.LoadDmxSettingsChanged", new ActionParameter("value", value));
				}
			}
		}

		public bool DeveloperMode
		{
			get { return this.developerMode; }
			set
			{
				if (this.developerMode != value)
				{
					this.developerMode = value;
					this.OnPropertyChanged("DeveloperMode");
				}
			}
		}

		public bool ForceLoadXMLFlag
		{
			get { return this.forceLoadXML; }
			set
			{
				if (this.forceLoadXML != value)
				{
					this.forceLoadXML = value;
					this.OnPropertyChanged("ForceLoadXMLFlag");
					this.ContextExecutor.BeginFireEvent("ShowFileBrowser.ForceLoadXMLChanged", new ActionParameter("value", value));
				}
			}
		}

		public bool IsLoadAvailable
		{
			get { return this.isLoadAvailable; }
			set
			{
				if (this.isLoadAvailable != value)
				{
					this.isLoadAvailable = value;
					this.OnPropertyChanged("IsLoadAvailable");
				}
			}
		}

		public bool ImportAvailable
		{
			get { return this.importAvailable; }
			set
			{
				if (this.importAvailable != value)
				{
					this.importAvailable = value;
					this.OnPropertyChanged("ImportAvailable");
				}
			}
		}

		public bool LoadAndImportAvailable
		{
			get { return this.loadAndImportAvailable; }
			set
			{
				if (this.loadAndImportAvailable != value)
				{
					this.loadAndImportAvailable = value;
					this.OnPropertyChanged("LoadAndImportAvailable");
				}
			}
		}

		public ObservableCollection<ShowTypeFilterViewModel> Types
		{
			get { return this.types; }
			set
			{
				if (this.types != value)
				{
					this.types = value;
					this.OnPropertyChanged("Types");
				}
			}
		}

		/// <summary>
		/// The setter raises no TypeFilter notification; RefreshFilters updates the buttons'
		/// IsSelected instead.
		/// </summary>
		public string TypeFilter
		{
			get { return this.type; }
			set
			{
				if (this.type != value)
				{
					this.type = value;
					this.RefreshFilters();
				}
			}
		}

		protected override void RefreshFilters()
		{
			base.RefreshFilters();
			// Four fixed buttons in this order; only the one whose id equals TypeFilter is
			// selected, so "QuickSave" selects the third.
			this.Types.SyncModels(new string[] { AllTypeKey, UserShowKey, "QuickSave", "AutoSave" },
				(info, model) =>
				{
					model.Id = info;
					model.IsSelected = info == this.TypeFilter;
				});
		}

		protected override bool IsInFilters(AcwShowVersionInformation version)
		{
			// The base filters are checked first and short-circuit the type check.
			return base.IsInFilters(version) && this.IsInTypeFilter(version);
		}

		protected override bool IsInFileTypesToDisplay(AcwShowVersionInformation version)
		{
			// Only Titan, XML and AutoSave files are listed.
			return version.FileType == AcwTitanShowFileType.Titan ||
					version.FileType == AcwTitanShowFileType.XML ||
					version.FileType == AcwTitanShowFileType.AutoSave;
		}

		/// <summary>
		/// With "Manual", tags "QuickSave" or none pass and "AutoSave" fails; with "All",
		/// everything passes; with "QuickSave", only that exact tag passes.
		/// </summary>
		private bool IsInTypeFilter(AcwShowVersionInformation version)
		{
			return
				this.TypeFilter == AllTypeKey ||
				this.TypeFilter == version.Tag ||
				(this.TypeFilter == UserShowKey && version.Tag != "AutoSave");
		}


		/// <summary>
		/// Plain notifying flag; nothing in this class reads it.
		/// </summary>
		public bool LoadConfirmMode
		{
			get { return this.loadConfirmMode; }
			set
			{
				if (this.loadConfirmMode != value)
				{
					this.loadConfirmMode = value;
					this.OnPropertyChanged("LoadConfirmMode");
				}
			}
		}
	}
}
