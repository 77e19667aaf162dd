/*
 * Holds the display state of one media server, taken from a MediaServerInformation snapshot
 * through FillFromInformation. That method copies identity and disk figures, formats usage text,
 * sets a near-full warning, and then calls RefreshBanks to bring the Banks collection in line with
 * the snapshot's banks. The same snapshot instance is ignored unless the call comes from an update
 * poll. A poll does not close an open bank-selection popup. SelectedBank holds a bank name, and
 * each bank's IsSelected is set by comparing against it.
 */
using System.Collections.ObjectModel;
using Weltezo.Acw.Ai;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Media;

namespace Weltezo.Screens.Touch.Controls
{
    public class MediaServerViewModel
        : ViewModelBase
    {
        /// <summary>
        /// Only FillFromInformation assigns this, so it always matches the last snapshot applied.
        /// </summary>
        public MediaServerInformation Info { get; private set; }

        /// <summary>
        /// Raises no change notification. RefreshBanks copies it into each bank's ServerId, so it
        /// must be set before banks are refreshed.
        /// </summary>
        public string Id { get; set; }

        private string name = string.Empty;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string mediaLibraryPath = string.Empty;

        public string MediaLibraryPath
        {
            get
            {
                return mediaLibraryPath;
            }
            set
            {
                if (mediaLibraryPath != value)
                {
                    mediaLibraryPath = value;
                    OnPropertyChanged("MediaLibraryPath");
                }
            }
        }

        bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        ulong occupiedDiskSpace;

        public ulong OccupiedDiskSpace
        {
            get
            {
                return occupiedDiskSpace;
            }
            set
            {
                if (occupiedDiskSpace != value)
                {
                    occupiedDiskSpace = value;
                    OnPropertyChanged("OccupiedDiskSpace");
                }
            }
        }

        ulong totalDiskSpace;

        public ulong TotalDiskSpace
        {
            get
            {
                return totalDiskSpace;
            }
            set
            {
                if (totalDiskSpace != value)
                {
                    totalDiskSpace = value;
                    OnPropertyChanged("TotalDiskSpace");
                }
            }
        }

        string occupiedDiskSpaceDisplay = string.Empty;

        public string OccupiedDiskSpaceDisplay
        {
            get
            {
                return occupiedDiskSpaceDisplay;
            }
            set
            {
                if (occupiedDiskSpaceDisplay != value)
                {
                    occupiedDiskSpaceDisplay = value;
                    OnPropertyChanged("OccupiedDiskSpaceDisplay");
                }
            }
        }

        string freeSpaceDisplay = string.Empty;

        public string FreeSpaceDisplay
        {
            get
            {
                return freeSpaceDisplay;
            }
            set
            {
                if (freeSpaceDisplay != value)
                {
                    freeSpaceDisplay = value;
                    OnPropertyChanged("FreeSpaceDisplay");
                }
            }
        }

        bool showDiskSpaceWarning;

        public bool ShowDiskSpaceWarning
        {
            get
            {
                return showDiskSpaceWarning;
            }
            set
            {
                if (showDiskSpaceWarning != value)
                {
                    showDiskSpaceWarning = value;
                    OnPropertyChanged("ShowDiskSpaceWarning");
                }
            }
        }

        bool showBankSelectionPopup = false;

        public bool ShowBankSelectionPopup
        {
            get
            {
                return showBankSelectionPopup;
            }
            set
            {
                if (showBankSelectionPopup != value)
                {
                    showBankSelectionPopup = value;
                    OnPropertyChanged("ShowBankSelectionPopup");
                }
            }
        }

        /// <summary>
        /// The collection is kept and synchronised in place by RefreshBanks. Replacing it through
        /// the setter raises "Banks" so bindings pick up the new instance.
        /// </summary>
        ObservableCollection<MediaServerBankViewModel> banks = new ObservableCollection<MediaServerBankViewModel>();

        public ObservableCollection<MediaServerBankViewModel> Banks
        {
            get
            {
                return banks;
            }
            set
            {
                if (banks != value)
                {
                    banks = value;
                    OnPropertyChanged("Banks");
                }
            }
        }

        /// <summary>
        /// Compared by ordinal string equality with each bank's Info.Name, so a difference in case
        /// counts as no match.
        /// </summary>
        string selectedBank = string.Empty;

        public string SelectedBank
        {
            get
            {
                return selectedBank;
            }
            set
            {
                if (selectedBank != value)
                {
                    selectedBank = value;
                    OnPropertyChanged("SelectedBank");
                }
            }
        }

        public void FillFromInformation(MediaServerInformation info, bool fromUpdatePoll)
        {
            // A repeat call with the same instance does nothing. With fromUpdatePoll set, it
            // always reapplies, which picks up changes to an object that is reused between polls.
            if (Info != info || fromUpdatePoll)
            {
                Info = info;

                if (Info != null)
                {
                    Id = Info.Id;
                    Name = Info.Name;
                    MediaLibraryPath = Info.LibraryPath;
                    OccupiedDiskSpace = Info.OccupiedSpace;
                    TotalDiskSpace = Info.DiskSize;

                    // The total is formatted first and reports, through suffixIndex, the unit it
                    // chose. The occupied value is then formatted in that same unit without a
                    // suffix, so "occupied / total" reads in one unit.
                    int suffixIndex = 0;

                    //Return the calculate amount, including the suffix
                    string total = MediaHelper.GetFileSize(TotalDiskSpace, true, out suffixIndex);

                    //Do not return the suffix for this value
                    string occupied = MediaHelper.GetFileSize(OccupiedDiskSpace, false, suffixIndex);

                    // The free space is an unsigned subtraction. If OccupiedSpace exceeds DiskSize
                    // it wraps to a huge value, or throws if overflow checking is enabled.
                    FreeSpaceDisplay = string.Format("{0} free)", MediaHelper.GetFileSize(TotalDiskSpace - OccupiedDiskSpace, true));
                    OccupiedDiskSpaceDisplay = string.Format("{0} / {1}", occupied, total);

                    // Both values are converted to double, so a zero total does not throw. 0/0
                    // gives NaN, which means no warning, and any positive amount over 0 gives
                    // Infinity, which means a warning. For example, 460 of 500 is 0.92 and warns,
                    // while 450 of 500 is exactly 0.9 and does not.
                    ShowDiskSpaceWarning = (double)OccupiedDiskSpace / (double)TotalDiskSpace > 0.9;

                    // A background poll leaves the popup open so it does not close while the user
                    // is choosing a bank.
                    if (!fromUpdatePoll)
                    {
                        ShowBankSelectionPopup = false;
                    }

                    // Runs last so that each bank gets the Id assigned above.
                    RefreshBanks();
                }
                else
                {
                    Id = string.Empty;
                    Name = string.Empty;
                    MediaLibraryPath = string.Empty;
                    OccupiedDiskSpace = 0;
                    TotalDiskSpace = 0;
                    OccupiedDiskSpaceDisplay = string.Empty;
                    ShowDiskSpaceWarning = false;
                    ShowBankSelectionPopup = false;

                    Banks.DisposeAndClear();
                }
            }
        }

        /// <summary>
        /// Can also be called alone, for example after SelectedBank changes, to re-mark which bank
        /// is selected. It reads only the current Info.
        /// </summary>
        public void RefreshBanks()
        {
            if (Info != null && Info.Banks != null)
            {
                // For each pair of bank information and bank view model, the callback assigns Info
                // first, which updates the bank's Name. It then stamps the server Id and
                // recomputes IsSelected.
                Banks.SyncModels(Info.Banks, (info, model) =>
                {
                    model.Info = info;
                    model.ServerId = Id;
                    model.IsSelected = (info.Name == SelectedBank);
                });
            }
            else
            {
                Banks.DisposeAndClear();
            }
        }
    }
}
