/*
 * Base view model for a touch show-file browser, built on the discovered shows of a
 * ShowController. Assigning Show calls Fill, which loads the drive list into allDrives and
 * collects shows from every drive into allShows. RefreshFilters then syncs the Drives, Versions
 * and Shows collections against the current drive, text and show selection and the subclass's
 * file-type rule. Every filter setter ends in RefreshFilters, so the collections follow user
 * input. While allDrives or allShows is null, all three collections are disposed and emptied.
 */
using Weltezo.Acw.Titan.Show;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.Controls.ShowFileBrowser;
using Weltezo.Titan.Controllers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Weltezo.Screens.Touch.Controls
{
  public abstract class ShowFileBrowserViewModelBase : ViewModelBase
  {
    /// <summary>
    /// Key of the placeholder show that stands for every show; when SelectedShow equals it,
    /// IsInSelectedShow applies no show filter.
    /// </summary>
    protected const String AllShowKey = "All";

    private ObservableCollection<ShowFileViewModel> showModels = new ObservableCollection<ShowFileViewModel>();

    private Menus.ContextExecutor contextExecutor;

    public virtual Menus.ContextExecutor ContextExecutor
    {
      get => contextExecutor;
      set => contextExecutor = value;
    }

    public ObservableCollection<ShowFileViewModel> Shows
    {
      get => showModels;
      set
      {
        if (showModels != value)
        {
          showModels = value;
          OnPropertyChanged(nameof(Shows));
        }
      }
    }

    private String selectedShow = "All";

    public String SelectedShow
    {
      get => selectedShow;
      set
      {
        if (selectedShow != value)
        {
          selectedShow = value;
          OnPropertyChanged(nameof(SelectedShow));

          OnSelectedSelectedShowChange();
        }
      }
    }

    protected virtual void OnSelectedSelectedShowChange()
    {
      // Relies on ContextExecutor having been assigned. Fires the version-changed event with an
      // empty key, then refreshes the lists for the new show.
      ContextExecutor.BeginFireEvent("ShowFileBrowser.SelectedVersionChanged", new Menus.ActionParameter("version", AcwPathDeviceKey.Empty));
      RefreshFilters();
    }

    private ObservableCollection<ShowVersionViewModel> versions = new ObservableCollection<ShowVersionViewModel>();

    /// <summary>
    /// Static, so every instance shares this placeholder; RefreshFilters puts it first in Shows.
    /// </summary>
    protected static AcwShowInformation allShowsModel = new AcwShowInformation()
    {
      Name = AllShowKey,
    };

    public ObservableCollection<ShowVersionViewModel> Versions
    {
      get => versions;
      set
      {
        if (versions != value)
        {
          versions = value;
          OnPropertyChanged(nameof(Versions));
        }
      }
    }

    private AcwPathDeviceKey selectedVersion;

    public AcwPathDeviceKey SelectedVersion
    {
      get => selectedVersion;
      set
      {
        if (selectedVersion != value)
        {
          selectedVersion = value;
          OnPropertyChanged(nameof(SelectedVersion));

          // Refreshing before OnSelectedVersionChange updates each version model's IsSelected
          // before the name label changes.
          RefreshFilters();

          OnSelectedVersionChange(value);
        }
      }
    }

    protected virtual void OnSelectedVersionChange(AcwPathDeviceKey value)
    {
      AcwShowVersionInformation version = GetVersionInformation(SelectedVersion);
      SelectedVersionName = ShowVersionViewModel.GetVersionLabel(version);
    }
    
    private String selectedVersionName;

    public String SelectedVersionName
    {
      get => selectedVersionName;
      set
      {
        if (selectedVersionName != value)
        {
          selectedVersionName = value;
          OnPropertyChanged(nameof(SelectedVersionName));
        }
      }
    }

    private DriveType selectedVersionDriveType;

    public DriveType SelectedVersionDrive
    {
      get => selectedVersionDriveType;
      set
      {
        if (selectedVersionDriveType != value)
        {
          selectedVersionDriveType = value;
          OnPropertyChanged(nameof(SelectedVersionDrive));
        }
      }
    }

    /// <summary>
    /// Returns whatever TryParse leaves in its out value, and TryParse's success result is ignored.
    /// </summary>
    protected AcwShowVersionInformation GetVersionInformation(AcwPathDeviceKey versionPath)
    {
      AcwShowVersionInformation version = null;
      AcwShowVersionInformation.TryParse(versionPath, out version);
      return version;
    }

    private ObservableCollection<DriveFilterViewModel> driveModels = new ObservableCollection<DriveFilterViewModel>();

    public ObservableCollection<DriveFilterViewModel> Drives
    {
      get => driveModels;
      set
      {
        if (driveModels != value)
        {
          driveModels = value;
          OnPropertyChanged(nameof(Drives));
        }
      }
    }

    /// <summary>
    /// The All key means no drive filtering, and it starts selected.
    /// </summary>
    private AcwPathDeviceKey driveFilter = AcwPathDeviceKey.All;

    public AcwPathDeviceKey DriveFilter
    {
      get => driveFilter;
      set
      {
        if (driveFilter != value)
        {
          driveFilter = value;
          RefreshFilters();
        }
      }
    }

    private String searchString;

    public String SearchString
    {
      get => searchString;
      set
      {
        if (searchString != value)
        {
          searchString = value;
          OnPropertyChanged(nameof(SearchString));

          // The regex matches where the search text starts a word or begins right after a
          // letter-to-digit change. For example, "2" matches "Show2" because 'w' comes before '2',
          // and "sh" matches "Show", but "how" does not, since "S" and "h" have no boundary
          // between them. Regex.Escape makes any regex symbols in the text literal.
          SearchFilter = new Regex($"(\\b|((?<=[a-zA-Z])(?=[0-9]))){Regex.Escape(value)}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

          RefreshFilters();
        }
      }
    }

    protected Regex SearchFilter { get; set; }

    private Boolean isFilterEditting;

    public Boolean IsFilterEditing
    {
      get => isFilterEditting;
      set
      {
        if (isFilterEditting != value)
        {
          isFilterEditting = value;
          OnPropertyChanged(nameof(IsFilterEditing));
        }
      }
    }


    private String currentShowName;

    public String CurrentShowName
    {
      get => currentShowName;
      set
      {
        if (currentShowName != value)
        {
          currentShowName = value;
          OnPropertyChanged(nameof(CurrentShowName));
        }
      }
    }
    private ShowController? showController;

    public ShowController? Show
    {
      get => showController;
      set
      {
        if (showController != value)
        {
          showController = value;

          // Fill runs on every change, including a change to null.
          Fill();
        }
      }
    }

    protected Dictionary<String, AcwShowInformation>? allShows;
    protected IEnumerable<ShowController.TitanShowFileDirectory>? allDrives;

    /// <summary>
    /// With a null Show, allDrives and allShows keep their earlier values, and only the refresh
    /// runs.
    /// </summary>
    public void Fill()
    {
      if (Show != null)
      {
        allDrives = GetDrives();
        allShows = new Dictionary<String, AcwShowInformation>();
        foreach (ShowController.TitanShowFileDirectory drive in allDrives)
        {
          // Each drive's discovery writes into the same dictionary, so every show from all drives
          // lands in allShows.
          Show.DiscoverShows(drive, allShows);
        }
      }

      RefreshFilters();
    }

    protected virtual IEnumerable<ShowController.TitanShowFileDirectory> GetDrives()
    {
      // The null-forgiving operator relies on Fill calling this only after its null check.
      return Show!.GetDrives(false);
    }

    protected virtual void RefreshFilters()
    {
      if (allDrives != null && allShows != null)
      {
        // A synthetic All entry goes first, then the real drives; IsSelected marks whichever entry
        // equals DriveFilter.
        Drives.SyncModels(Enumerable.Repeat(new ShowController.TitanShowFileDirectory()
        {
          PathDevice = AcwPathDeviceKey.All,
          Label = AcwPathDeviceKey.All.Path,
        }, 1).Concat(allDrives), (info, model) =>
        {
          model.Id = info.PathDevice.ToString();
          model.Label = info.Label;
          model.Tag = info.PathDevice;
          model.IsSelected = info.PathDevice == DriveFilter;
          model.DriveIcon = info.Type;
          model.DrivePathKey = info.PathDevice;
        });

        // Only shows with at least one version that passes IsInFilters get an entry here. This
        // dictionary feeds both the Versions list and the Shows list.
        Dictionary<String, IEnumerable<AcwShowVersionInformation>> visibleVersions = new Dictionary<String, IEnumerable<AcwShowVersionInformation>>();

        foreach (KeyValuePair<String, AcwShowInformation> show in allShows)
        {
          if (show.Value.Versions != null)
          {
            var relevantVersions = show.Value.Versions.Where(v => IsInFilters(v)).ToList();
            if (relevantVersions.Count > 0)
            {
              visibleVersions.Add(show.Key, relevantVersions);
            }
          }
        }

        int index = 0;

        // Versions come only from the selected show, or from all shows under the All key,
        // flattened and ordered newest first by TimeStamp.
        Versions.SyncModels<AcwShowVersionInformation, ShowVersionViewModel>(visibleVersions.Where(s => IsInSelectedShow(s.Key)).SelectMany(s => s.Value).OrderByDescending(v => v.TimeStamp), (info, model) =>
        {
          model.Info = info;
          model.IsSelected = info.PathDevice == SelectedVersion;
          model.DriveIcon = GetDriveTypeFromPath(info.PathDevice);
          // The captured index counts callback calls, so the first call gets IsLatest; the source
          // is already ordered newest first.
          model.IsLatest = (index++) == 0;
        });

        // The placeholder show comes first, followed by shows that have visible versions, ordered
        // by their latest version's TimeStamp. The placeholder normally has no dictionary entry,
        // so its VersionCount is left as it was.
        Shows.SyncModels(Enumerable.Repeat(allShowsModel, 1).Concat(allShows.Values.Where(s => visibleVersions.ContainsKey(s.Name)).OrderByDescending(s => s.LatestVersion.TimeStamp)), (info, model) =>
        {
          model.Info = info;
          model.IsSelected = info.Name == SelectedShow;
          if (visibleVersions.ContainsKey(info.Name))
          {
            model.VersionCount = visibleVersions[info.Name].Count();
          }
        });
      }
      else
      {
        Drives.DisposeAndClear();
        Versions.DisposeAndClear();
        Shows.DisposeAndClear();
      }
    }

    protected DriveType GetDriveTypeFromPath(AcwPathDeviceKey pathDevice)
    {
      // A drive matches when its DeviceId equals the version's and the version path contains the
      // drive path as a substring. For example, drive "D:\" matches "D:\Shows\A". allDrives is
      // non-null here because the only caller runs inside RefreshFilters' check.
      ShowController.TitanShowFileDirectory? drive = allDrives!.FirstOrDefault(drive => drive.PathDevice.DeviceId == pathDevice.DeviceId && pathDevice.Path.Contains(drive.PathDevice.Path));

      if (drive != null)
      {
        return drive.Type;
      }
      else
      {
        return DriveType.Unknown;
      }
    }

    protected virtual Boolean IsInFilters(AcwShowVersionInformation version)
    {
      // A version must pass the text, drive and subclass file-type checks together to count as
      // visible.
      return IsInTextFilter(version)
        && IsInDriveFilter(version)
        && IsInFileTypesToDisplay(version);
    }

    protected abstract Boolean IsInFileTypesToDisplay(AcwShowVersionInformation version);

    private Boolean IsInTextFilter(AcwShowVersionInformation version)
    {
      if (String.IsNullOrEmpty(SearchString))
      {
        return true;
      }
      else
      {
        // A version passes when its ShowName or its Tag matches.
        return SearchFilter.IsMatch(version.ShowName) || SearchFilter.IsMatch(version.Tag);
      }
    }

    private Boolean IsInDriveFilter(AcwShowVersionInformation version)
    {
      if (DriveFilter == AcwPathDeviceKey.All)
      {
        return true;
      }
      else
      {
        return CheckIfVersionIsOnDrive(version, DriveFilter);
      }
    }

    protected Boolean IsInSelectedShow(String showName)
    {
      return SelectedShow == AllShowKey || showName == SelectedShow;
    }

    private Boolean CheckIfVersionIsOnDrive(AcwShowVersionInformation version, AcwPathDeviceKey drive)
    {
      // Compares path roots, so "D:\Shows\X" and "D:\" both give "D:\", and also requires the same
      // DeviceId.
      return Directory.GetDirectoryRoot(version.PathDevice.Path) == Directory.GetDirectoryRoot(drive.Path) && version.PathDevice.DeviceId == drive.DeviceId;
    }

    protected override void OnDispose()
    {
      try
      {
        Shows.DisposeAndClear();
        Versions.DisposeAndClear();
        Drives.DisposeAndClear();
      }
      finally
      {
        base.OnDispose();
      }
    }
  }
}
