/*
 * Backs a touch screen for browsing local drives and folders, picking files, choosing target media
 * servers with one bank each, and following an upload. Folder reads fill MediaFolders and
 * MediaFiles from CurrentPath. Server lists arrive through FillMediaServers for a full replacement
 * or UpdateMediaServers for polls; both resolve each server's bank in SelectedBankMap before
 * RefreshMediaServers rebuilds the server models. Selection changes end in RefreshMediaFiles,
 * which matches selected file names against the chosen banks, and RunSelectedFileSizeCheck, which
 * compares the selection size with free space. Those two results feed ShowUploadWarning, and
 * SyncUploadModels copies upload snapshots into the upload panel.
 */
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan.Media;
using Weltezo.Acw.Upload;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Weltezo.Screens.Touch.Controls
{
    public class MediaBrowserViewModel : ViewModelBase
    {
        /// <summary>
        /// Open state of three explanation popups, each exposed through its own notifying property
        /// at the end of the class.
        /// </summary>
        private bool bandwidthSaverDescriptionOpen;
        private bool autoTranscodeDescriptionOpen_Selection;
        private bool autoTranscodeDescriptionOpen_Upload;

        /// <summary>
        /// Makes the item's path the current path and reloads folders and files from it; the file
        /// and server selections are left as they are.
        /// </summary>
        public void SelectMediaItem(MediaItemViewModel item)
        {
            CurrentPath = item.ItemPath;
            RefreshFoldersAndFiles();
        }

        /// <summary>
        /// Adds every file listed in the current folder to the selection and keeps picks from other
        /// folders. The folder reload repaints the ticks, RefreshMediaFiles rechecks name
        /// conflicts, and UpdateSelectedFileDetails then recounts and resizes the whole selection.
        /// </summary>
        public void SelectAllFiles()
        {
            foreach (var file in MediaFiles)
            {
                SelectedFiles.Add(file.ItemPath);
            }

            RefreshFoldersAndFiles();
            RefreshMediaFiles();

            UpdateSelectedFileDetails();
        }

        /// <summary>
        /// With preview false, each given path flips: a selected file is dropped and an unselected
        /// one is added, so committing {a, b} when a is already chosen leaves b selected and a not.
        /// With preview true nothing is committed; the set is only stored so the reload below can
        /// show it, and the next committed call clears it.
        /// </summary>
        public void SelectFiles(HashSet<string> filesToSelect, bool preview)
        {
            if (!preview)
            {
                foreach (var file in filesToSelect)
                {
                    if (!SelectedFiles.Remove(file))
                        SelectedFiles.Add(file);
                }

                UpdateSelectedFileDetails();
                SelectedFilesPreview.Clear();
            }
            else
            {
                // Stored by reference, not copied, so the Clear in the commit branch empties this
                // same instance.
                SelectedFilesPreview = filesToSelect;
            }
            
            // Both branches repaint the file ticks and rerun the conflict and space checks. In
            // preview mode the count and byte total are not recomputed, because
            // UpdateSelectedFileDetails runs only on commit.
            RefreshFoldersAndFiles();
            RefreshMediaFiles();
        }

        public void CurrentPathUpOne()
        {
            // GetDirectoryName returns null at a drive root such as C:\, so the current path stays
            // at the root instead of becoming null.
            var parent = Path.GetDirectoryName(CurrentPath);
            if (parent != null)
            {
                CurrentPath = parent;
                RefreshFoldersAndFiles();
            }
        }

        #region Selected Files

        /// <summary>
        /// Full paths of committed picks. They can span several folders, since browsing never
        /// clears this set.
        /// </summary>
        public HashSet<string> SelectedFiles = new HashSet<string>();
        /// <summary>
        /// Paths under a pending gesture. RefreshFoldersAndFiles shows a file ticked when it is in
        /// exactly one of these two sets.
        /// </summary>
        public HashSet<string> SelectedFilesPreview = new HashSet<string>();

        public void ClearFileSelection()
        {
            // Tests the cached count from the last UpdateSelectedFileDetails rather than the set
            // itself, so it stays correct only while each commit to SelectedFiles is followed by
            // that call.
            if (SelectedFilesCount > 0)
            {
                SelectedFiles.Clear();
                RefreshFoldersAndFiles();
                RefreshMediaFiles();

                UpdateSelectedFileDetails();
            }
        }

        /// <summary>
        /// Recomputes the count, byte total and display text of the committed selection from disk,
        /// then reruns the free-space check with the new total.
        /// </summary>
        private void UpdateSelectedFileDetails()
        {
            SelectedFilesCount = SelectedFiles.Count;

            // Reset before summing because the total is a field that RunSelectedFileSizeCheck also
            // reads. FileInfo.Length is in bytes and is added as ulong.
            totalSelectedFileSize = 0;
            foreach (var path in SelectedFiles)
            {
                // A selected file that has been deleted or moved since it was picked adds nothing.
                var info = new FileInfo(path);
                if (info.Exists)
                    totalSelectedFileSize += (ulong)info.Length;
            }

            TotalFileSizeText = MediaHelper.GetFileSize(totalSelectedFileSize);

            RunSelectedFileSizeCheck();
        }

        public string TotalFileSizeText
        {
            get { return totalFileSizeText; }
            set
            {
                if (totalFileSizeText != value)
                {
                    totalFileSizeText = value;
                    OnPropertyChanged("TotalFileSizeText");
                }
            }
        }

        public int SelectedFilesCount
        {
            get { return selectedFilesCount; }
            set
            {
                if (selectedFilesCount != value)
                {
                    selectedFilesCount = value;
                    OnPropertyChanged("SelectedFilesCount");
                }
            }
        }

        public bool ShowSelectedFileSizeWarning
        {
            get { return showSelectedFileSizeWarning; }
            set
            {
                if (showSelectedFileSizeWarning != value)
                {
                    showSelectedFileSizeWarning = value;
                    OnPropertyChanged("ShowSelectedFileSizeWarning");
                    // Only a real change reaches UpdateUploadWarning, which keeps
                    // ShowUploadWarning in step with this flag and FileConflict.
                    UpdateUploadWarning();
                }
            }
        }
        

        /// <summary>
        /// Byte sum of the selected files that still exist. UpdateSelectedFileDetails writes it and
        /// the free-space check reads it.
        /// </summary>
        private ulong totalSelectedFileSize;
        /// <summary>
        /// Result of the last folder read. It is null when GetMediaFolderInfo returned nothing for
        /// CurrentPath, and then both lists are emptied.
        /// </summary>
        MediaFolderInformation CurrentFolderInfo;
        private string totalFileSizeText = "0 Bytes";
        private int selectedFilesCount;
        private bool showSelectedFileSizeWarning;
        

        #endregion

        #region Media Servers

        /// <summary>
        /// Ids of servers ticked as upload targets. RefreshMediaServers trims the set to the ids in
        /// the last server list.
        /// </summary>
        public HashSet<string> SelectedServers = new HashSet<string>();
        /// <summary>
        /// Bank names per server id waiting to be applied. Each is used at most once, when that
        /// server arrives with banks and has no bank chosen yet.
        /// </summary>
        Dictionary<string, string> bankSelectionToRestore = new Dictionary<string,string>();

        /// <summary>
        /// Restores a saved server-to-bank selection, but only while nothing is selected, so a live
        /// choice is not overwritten here. The bank names take effect at the next server
        /// information update, and the server list is not redrawn in this method.
        /// </summary>
        public void SetServerSelection(Dictionary<string,string> selection)
        {
            if (SelectedServers.Count == 0)
            {
                foreach (var server in selection)
                {
                    SelectedServers.Add(server.Key);
                    bankSelectionToRestore[server.Key] = server.Value;
                }
            }
        }

        /// <summary>
        /// Builds the shape that SetServerSelection accepts: server id mapped to bank name.
        /// Selected servers whose bank is missing or null are left out, so a server with no banks
        /// does not appear.
        /// </summary>
        public Dictionary<string,string> GetServerSelection()
        {
            Dictionary<string, string> selection = new Dictionary<string, string>();

            foreach (var server in SelectedServers)
            {
                MediaServerBankInformation bank;
                if (SelectedBankMap.TryGetValue(server, out bank) && bank != null)
                {
                    selection.Add(server, bank.Name);
                }
            }

            return selection;
        }

        /// <summary>
        /// Flips one server into or out of the selection. The refresh redraws the ticks, closes
        /// bank popups and reruns the conflict and space checks.
        /// </summary>
        public void ToggleServerSelection(string server)
        {
            if(!SelectedServers.Remove(server))
                SelectedServers.Add(server);

            this.RefreshMediaServers(false);
        }

        public void ToggleAllServerSelection()
        {
            // Selects all when the counts differ and clears otherwise. With three servers listed,
            // two ticked becomes all three, and three ticked becomes none.
            if (SelectedServers.Count != MediaServers.Count)
            {
                foreach (var server in MediaServers)
                {
                    SelectedServers.Add(server.Id);
                }
            }
            else
            {
                SelectedServers.Clear();
            }

            this.RefreshMediaServers(false);
        }

        public void ClearServerSelection()
        {
            SelectedServers.Clear();

            this.RefreshMediaServers(false);
        }

        public void CloseBankSelectionPopup()
        {
            foreach (var server in MediaServers)
            {
                server.ShowBankSelectionPopup = false;
            }
        }

        /// <summary>
        /// Closes every bank popup except the one whose server Id equals except, so opening one
        /// popup can shut the others.
        /// </summary>
        public void CloseBankSelectionPopup(string except)
        {
            foreach (var server in MediaServers.Where(s => s.Id != except))
            {
                server.ShowBankSelectionPopup = false;
            }
        }

        /// <summary>
        /// Returns early for an unknown server id or a bank name missing from that server's
        /// Info.Banks, so nothing is stored unless the bank exists in the current list.
        /// </summary>
        public void SelectBank(string server, string bank)
        {
            var s = MediaServers.FirstOrDefault(sr => sr.Id == server);
            if (s == null || s.Info == null)
                return;

            var b = s.Info.Banks.FirstOrDefault(bk => bk.Name == bank);
            if (b == null)
                return;

            // Stores the bank object rather than its name, so RefreshMediaFiles can read its file
            // list directly; the next server update rebinds it by name.
            SelectedBankMap[server] = b;

            s.SelectedBank = bank;
            s.RefreshBanks();

            RefreshMediaServers(false);
        }

        #endregion

        #region File Browser

        private ObservableCollection<MediaDriveViewModel> mediaDrives = new ObservableCollection<MediaDriveViewModel>();
        private ObservableCollection<MediaFolderViewModel> mediaFolders = new ObservableCollection<MediaFolderViewModel>();
        private ObservableCollection<MediaFileViewModel> mediaFiles = new ObservableCollection<MediaFileViewModel>();
        private ObservableCollection<MediaServerViewModel> mediaServers = new ObservableCollection<MediaServerViewModel>();
        private ObservableCollection<MediaFileViewModel> serverFiles = new ObservableCollection<MediaFileViewModel>();

        public ObservableCollection<MediaDriveViewModel> MediaDrives
        {
            get { return mediaDrives; }
            set
            {
                if (mediaDrives != value) {
                    mediaDrives = value;
                    OnPropertyChanged("MediaDrives");
                }
            }
        }

        public ObservableCollection<MediaFolderViewModel> MediaFolders
        {
            get { return mediaFolders; }
            set
            {
                if (mediaFolders != value)
                {
                    mediaFolders = value;
                    OnPropertyChanged("MediaFolders");
                }
            }
        }

        public ObservableCollection<MediaFileViewModel> MediaFiles
        {
            get { return mediaFiles; }
            set
            {
                if (mediaFiles != value)
                {
                    mediaFiles = value;
                    OnPropertyChanged("MediaFiles");
                }
            }
        }

        public string CurrentPath
        {
            get { return currentPath; }
            set 
            {
                if (currentPath != value)
                {
                    currentPath = value;
                    OnPropertyChanged("CurrentPath"); 
                }
            }
        }

        /// <summary>
        /// Chosen bank per server id. A null value means the server had no banks, or its chosen
        /// bank name vanished in the last update.
        /// </summary>
        private Dictionary<string,MediaServerBankInformation> SelectedBankMap = new Dictionary<string,MediaServerBankInformation>();
        /// <summary>
        /// Ids present in the last server list, used to drop stale entries from SelectedServers.
        /// </summary>
        private HashSet<string> AvailableMediaServers = new HashSet<string>();
        /// <summary>
        /// Latest server information, set by FillMediaServers and updated in place by polls. It
        /// stays null until the first fill, and while null RefreshMediaServers empties the panel.
        /// </summary>
        IEnumerable<MediaServerInformation> allMediaServers;

        private string currentPath = String.Empty;

        /// <summary>
        /// While a MediaController is attached, lists the ready fixed and removable drives and
        /// reloads the current folder. Without one, only the drive list is emptied; the folder and
        /// file lists keep their contents.
        /// </summary>
        public void Fill()
        {
            if (Media != null)
            {
                MediaDrives.SyncModels(DriveInfo.GetDrives().Where(d => d.IsReady && (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable)), (info, model) =>
                {
                    model.Info = info;
                });

                RefreshFoldersAndFiles();
            }
            else
            {
                MediaDrives.DisposeAndClear();
            }
        }

        /// <summary>
        /// Reads CurrentPath through MediaHelper and syncs the folder and file models with what it
        /// returns; each callback hands its model the new info.
        /// </summary>
        public void RefreshFoldersAndFiles()
        {
            CurrentFolderInfo = MediaHelper.GetMediaFolderInfo(CurrentPath);

            if (CurrentFolderInfo != null)
            {
                MediaFolders.SyncModels(CurrentFolderInfo.Folders, (info, model) =>
                {
                    model.Info = info;
                });

                MediaFiles.SyncModels(CurrentFolderInfo.Files, (info, model) =>
                {
                    model.Info = info;
                    // A file is ticked when it is in exactly one of SelectedFiles and
                    // SelectedFilesPreview. A committed file under a preview shows unticked,
                    // because committing would flip it off, and an uncommitted file under a
                    // preview shows ticked.
                    model.IsSelected = !(SelectedFiles.Contains(info.FullName) == SelectedFilesPreview.Contains(info.FullName));
                });
            }
            else
            {
                MediaFolders.DisposeAndClear();
                MediaFiles.DisposeAndClear();
            }
        }

        #endregion

        #region Media Server Panel

        public ObservableCollection<MediaServerViewModel> MediaServers
        {
            get { return mediaServers; }
            set
            {
                if (mediaServers != value)
                {
                    mediaServers = value;
                    OnPropertyChanged("MediaServers");
                }
            }
        }

        public ObservableCollection<MediaFileViewModel> ServerFiles
        {
            get { return serverFiles; }
            set
            {
                if (serverFiles != value)
                {
                    serverFiles = value;
                    OnPropertyChanged("ServerFiles");
                }
            }
        }

        /// <summary>
        /// Merges a server list into allMediaServers and re-resolves each server's bank in
        /// SelectedBankMap. A poll (allServers false) copies new data into known entries matched by
        /// Id and ignores unknown servers, so an earlier full fill must have set allMediaServers. A
        /// full fill replaces the list with the non-null entries.
        /// </summary>
        private void UpdateMediaServerInformation(IEnumerable<MediaServerInformation> servers, bool allServers)
        {
            AvailableMediaServers.Clear();

            if (!allServers)
            {
                foreach (var server in servers.Where(s => s != null))
                {
                    var target = allMediaServers.FirstOrDefault(s => s.Id == server.Id);
                    if (target != null)
                        target.Copy(server);
                }
            }
            else
            {
                // Where is deferred, so this stores the filtered query over servers, and each
                // later enumeration reads whatever that sequence holds at that time.
                allMediaServers = servers.Where(s => s != null);
            }
            
            foreach (var server in allMediaServers)
            {
                if (server.Banks != null && server.Banks.Any())
                {
                    if (SelectedBankMap.ContainsKey(server.Id) && SelectedBankMap[server.Id] != null)
                    {
                        // Rebinds the chosen bank by name to the fresh bank object. If the name is
                        // gone the entry becomes null, and the next update falls through to a
                        // pending saved name or to the first bank.
                        SelectedBankMap[server.Id] = server.Banks.FirstOrDefault(b => b.Name == SelectedBankMap[server.Id].Name);
                    }
                    else if (bankSelectionToRestore.ContainsKey(server.Id))
                    {
                        // A saved name from SetServerSelection is applied once and then dropped.
                        // If no bank has that name, the entry is null.
                        SelectedBankMap[server.Id] = server.Banks.FirstOrDefault(b => b.Name == bankSelectionToRestore[server.Id]);
                        bankSelectionToRestore.Remove(server.Id);
                    }
                    else
                    {
                        // With no earlier or saved choice, the first bank is taken, so a server
                        // that has banks gets one by default.
                        SelectedBankMap[server.Id] = server.Banks.FirstOrDefault();
                    }
                }
                else
                {
                    // A server with no banks stays listed and selectable, but GetServerSelection
                    // omits it and the conflict check skips it.
                    SelectedBankMap[server.Id] = null;
                }

                AvailableMediaServers.Add(server.Id);
            }
        }

        /// <summary>
        /// Poll path: updates known servers in place and redraws without closing open bank popups.
        /// </summary>
        public void UpdateMediaServers(IEnumerable<MediaServerInformation> servers)
        {
            UpdateMediaServerInformation(servers, false);
            this.RefreshMediaServers(true);
        }

        /// <summary>
        /// Full replacement of the server list, skipped while no MediaController is attached. With
        /// clearSelectedBanks true, every chosen bank is dropped, so each server falls back to a
        /// pending saved name or its first bank.
        /// </summary>
        public void FillMediaServers(IEnumerable<MediaServerInformation> servers, bool clearSelectedBanks)
        {
            if (Media != null)
            {
                if (clearSelectedBanks)
                    SelectedBankMap.Clear();

                UpdateMediaServerInformation(servers, true);
                this.RefreshMediaServers(false);
            }
        }

        

        /// <summary>
        /// Rebuilds the server models from allMediaServers, gives each its bank name and tick, then
        /// trims the selection and reruns the file checks. With fromUpdatePoll true, bank popups
        /// stay open, and the flag is passed on to FillFromInformation.
        /// </summary>
        public void RefreshMediaServers(bool fromUpdatePoll)
        {
            if (allMediaServers != null)
            {
                if(!fromUpdatePoll)
                    CloseBankSelectionPopup();

                MediaServers.SyncModels(allMediaServers, (info, model) =>
                {
                    MediaServerBankInformation bank;

                    // An empty bank name marks a server with no resolved bank.
                    if (SelectedBankMap.TryGetValue(info.Id, out bank) && bank != null)
                        model.SelectedBank = bank.Name;
                    else
                        model.SelectedBank = string.Empty;

                    model.FillFromInformation(info,fromUpdatePoll);
                    model.IsSelected = this.SelectedServers.Contains(model.Id);
                });

                // A server that left the list loses its selection here, so it no longer counts in
                // SelectedServerCount or in the checks that follow.
                this.SelectedServers.IntersectWith(AvailableMediaServers);
                RefreshMediaFiles();
            }
            else
            {
                MediaServers.DisposeAndClear();
            }
        }

        /// <summary>
        /// Recounts the selected servers and fills ServerFiles when exactly one is selected. It
        /// sets FileConflict when any selected server's bank already holds a file with the same
        /// name as a selected file.
        /// </summary>
        protected void RefreshMediaFiles()
        {
            SelectedServerCount = SelectedServers.Count;

            // Only file names are compared, without folders, using the set's default
            // case-sensitive comparison. Selecting D:\clips\intro.mp4 conflicts with a bank file
            // named intro.mp4 but not with Intro.mp4.
            HashSet<string> selectedFilenames = new HashSet<string>(SelectedFiles.Select(f => Path.GetFileName(f)));

            // The server file list appears only for a single target. With none or several selected
            // it is hidden, and its models stay as they were.
            if (SelectedServerCount == 1)
            {
                MediaServerBankInformation bank;
                if (SelectedBankMap.TryGetValue(SelectedServers.FirstOrDefault(), out bank) && bank != null)
                {
                    ServerFiles.SyncModels(bank.Files.OrderByAlphaNumeric(f => f.Filename), (info, model) =>
                    {
                        model.Name = info.Filename;
                        model.FileSize = info.FileSize;
                        model.FileSizeText = MediaHelper.GetFileSize(info.FileSize);
                        model.ModifiedTime = info.LastWriteTime;
                        model.IsImage = MediaHelper.IsPathForImageFile(info.Path);
                        model.ItemPath = info.Path;
                        model.IsConflicting = selectedFilenames.Contains(model.Name);
                    });
                }
                else
                {
                    ServerFiles.DisposeAndClear();
                }

                ShowServerFiles = true;
            }
            else
            {
                ShowServerFiles = false;
            }

            bool foundConflict = false;
            foreach (var server in SelectedServers)
            {
                MediaServerBankInformation bank;
                if (SelectedBankMap.TryGetValue(server, out bank) && bank != null)
                {
                    // Every selected server is checked, and one name clash on any of them is
                    // enough to raise the conflict.
                    foundConflict |= bank.Files.Any(f => selectedFilenames.Contains(f.Filename));
                }
            }

            FileConflict = foundConflict;

            RunSelectedFileSizeCheck();
        }

        void RunSelectedFileSizeCheck()
        {
            // Warns when any selected server's free space, total minus occupied, is at or below
            // the committed selection size. Free space of 500 with a selection of 500 warns,
            // because the test is <=; free space of 501 does not.
            ShowSelectedFileSizeWarning = MediaServers.Any(s => s.IsSelected && (s.TotalDiskSpace - s.OccupiedDiskSpace <= totalSelectedFileSize));
        }

        public int SelectedServerCount
        {
            get { return selectedServerCount; }
            set
            {
                if (selectedServerCount != value)
                {
                    selectedServerCount = value;
                    OnPropertyChanged("SelectedServerCount");
                }
            }
        }

        public bool ShowServerFiles
        {
            get { return showServerFiles; }
            set
            {
                if (showServerFiles != value)
                {
                    showServerFiles = value;
                    OnPropertyChanged("ShowServerFiles");
                }
            }
        }

        public bool ShowUploadWarning
        {
            get { return showUploadWarning; }
            set
            {
                if (showUploadWarning != value)
                {
                    showUploadWarning = value;
                    OnPropertyChanged("ShowUploadWarning");
                }
            }
        }

        /// <summary>
        /// Set without OnPropertyChanged, so the UI sees it only through ShowUploadWarning.
        /// </summary>
        protected bool FileConflict
        {
            get { return fileConflict; }
            set
            {
                if (fileConflict != value)
                {
                    fileConflict = value;
                    UpdateUploadWarning();
                }
            }
        }

        /// <summary>
        /// Shows the combined warning when names clash or space is short. Both flags' setters call
        /// this, so a change to either one updates it.
        /// </summary>
        private void UpdateUploadWarning()
        {
            ShowUploadWarning = FileConflict || ShowSelectedFileSizeWarning;
        }

        private int selectedServerCount;
        private bool showServerFiles;
        private bool showUploadWarning;
        private bool fileConflict;

        #endregion

        #region Upload Panel

        public ObservableCollection<MediaUploadViewModel> SourceMediaFiles
        {
            get { return sourceMediaFiles; }
            set
            {
                if (sourceMediaFiles != value)
                {
                    sourceMediaFiles = value;
                    OnPropertyChanged("SourceMediaFiles");
                }
            }
        }

        public ObservableCollection<MediaUploadViewModel> DestinationMediaServers
        {
            get { return destinationMediaServers; }
            set
            {
                if (destinationMediaServers != value)
                {
                    destinationMediaServers = value;
                    OnPropertyChanged("DestinationMediaServers");
                }
            }
        }

        ObservableCollection<MediaUploadViewModel> sourceMediaFiles = new ObservableCollection<MediaUploadViewModel>();
        ObservableCollection<MediaUploadViewModel> destinationMediaServers = new ObservableCollection<MediaUploadViewModel>();

        /// <summary>
        /// Copies an upload snapshot into the panel. Files are keyed by path and shown by name;
        /// servers are keyed by id and carry their name, status and whether the upload skips them;
        /// the progress figures follow.
        /// </summary>
        public void SyncUploadModels(MediaUploadData uploadInfo)
        {
            SourceMediaFiles.SyncModels(uploadInfo.FileUploadStatuses, (info, model) =>
            {
                model.Name = Path.GetFileName(info.Key);
                model.IsServer = false;
                model.SkipItem = false;

                model.ItemUploadStatus = info.Value;
            });

            DestinationMediaServers.SyncModels(uploadInfo.ServerUploadStatuses, (info, model) =>
            {
                model.Id = info.Key;
                model.Name = info.Value.Name;
                model.IsServer = true;

                model.SkipItem = uploadInfo.ServersToSkip.Contains(info.Key);

                model.ItemUploadStatus = info.Value.Status;
            });

            TotalUploadProgress = uploadInfo.OverallUploadProgress;
            CurrentUploadBytesUploaded = uploadInfo.CurrentBytesUploaded;
            CurrentUploadingFileSize = uploadInfo.CurrentUploadSize;
            CurrentUploadProgress = uploadInfo.CurrentUploadProgress;
            CurrentUploadingFile = uploadInfo.CurrentFilename;
            CurrentUploadingServer = uploadInfo.CurrentServerName;
        }

        public bool UploadInProgress
        {
            get { return uploadInProgress; }
            set
            {
                if (uploadInProgress != value)
                {
                    uploadInProgress = value;
                    OnPropertyChanged("UploadInProgress");
                    // Changing UploadInProgress also sets ShowUploadScreen to the same value, so
                    // an upload ending closes the screen. ShowUploadScreen can still be set on its
                    // own.
                    ShowUploadScreen = value;
                }
            }
        }

        public bool ShowUploadScreen
        {
            get { return showUploadScreen; }
            set
            {
                if (showUploadScreen != value)
                {
                    showUploadScreen = value;
                    OnPropertyChanged("ShowUploadScreen");
                }
            }
        }

        private bool uploadInProgress;
        private bool showUploadScreen;

        public double TotalUploadProgress
        {
            get { return totalUploadProgress; }
            set
            {
                if (totalUploadProgress != value)
                {
                    totalUploadProgress = value;
                    OnPropertyChanged("TotalUploadProgress");
                }
            }
        }

        public double CurrentUploadProgress
        {
            get { return currentUploadProgress; }
            set
            {
                if (currentUploadProgress != value)
                {
                    currentUploadProgress = value;
                    OnPropertyChanged("CurrentUploadProgress");
                }
            }
        }

        public double CurrentUploadingFileSize
        {
            // Stores the value as given and reports it divided by 1000, so a size of 2,500,000
            // reads back as 2500. The setter compares the raw value.
            get { return currentUploadingFileSize / 1000; }
            set
            {
                if (currentUploadingFileSize != value)
                {
                    currentUploadingFileSize = value;
                    OnPropertyChanged("CurrentUploadingFileSize");
                }
            }
        }

        public double CurrentUploadBytesUploaded
        {
            // Uses the same scaling as CurrentUploadingFileSize, so the two figures share one unit
            // for display.
            get { return currentUploadBytesUploaded / 1000; }
            set
            {
                if (currentUploadBytesUploaded != value)
                {
                    currentUploadBytesUploaded = value;
                    OnPropertyChanged("CurrentUploadBytesUploaded");
                }
            }
        }

        

        public string CurrentUploadingFile
        {
            get { return currentUploadingFile; }
            set
            {
                if (currentUploadingFile != value)
                {
                    currentUploadingFile = value;
                    OnPropertyChanged("CurrentUploadingFile");
                }
            }
        }

        public string CurrentUploadingServer
        {
            get { return currentUploadingServer; }
            set
            {
                if (currentUploadingServer != value)
                {
                    currentUploadingServer = value;
                    OnPropertyChanged("CurrentUploadingServer");
                }
            }
        }

        private double totalUploadProgress;
        private double currentUploadProgress;
        private double currentUploadingFileSize;
        private double currentUploadBytesUploaded;

        private string currentUploadingFile = string.Empty;
        private string currentUploadingServer = string.Empty;

        public bool LowPriority
        {
            get { return lowPriority; }
            set
            {
                if (lowPriority != value)
                {
                    lowPriority = value;
                    OnPropertyChanged("LowPriority");
                }
            }
        }

        public bool AutoTranscode
        {
            get { return autoTranscode; }
            set
            {
                if (autoTranscode != value)
                {
                    autoTranscode = value;
                    OnPropertyChanged("AutoTranscode");
                }
            }
        }

        bool lowPriority = false;
        /// <summary>
        /// Auto transcoding starts switched on and low priority starts off.
        /// </summary>
        bool autoTranscode = true;

        #endregion

        private MediaController mediaController;

        public MediaController Media
        {
            get { return mediaController; }
            set
            {
                if (mediaController != value)
                {
                    mediaController = value;

                    // Falls back to the controller's MyDocumentsPath only when no path is set yet,
                    // so an earlier browsing location is kept. Fill then rebuilds the drive list,
                    // or empties it when the controller is null.
                    if (mediaController != null && string.IsNullOrEmpty(CurrentPath))
                        CurrentPath = mediaController.MyDocumentsPath;

                    Fill();
                }
            }
        }

        public bool BandwidthSaverDescriptionOpen
        {
            get { return bandwidthSaverDescriptionOpen; }
            set
            {
                if (bandwidthSaverDescriptionOpen != value)
                {
                    bandwidthSaverDescriptionOpen = value;
                    OnPropertyChanged("BandwidthSaverDescriptionOpen");
                }
            }
        }

        public bool AutoTranscodeDescriptionOpen_Selection
        {
            get { return autoTranscodeDescriptionOpen_Selection; }
            set
            {
                if (autoTranscodeDescriptionOpen_Selection != value)
                {
                    autoTranscodeDescriptionOpen_Selection = value;
                    OnPropertyChanged("AutoTranscodeDescriptionOpen_Selection");
                }
            }
        }

        public bool AutoTranscodeDescriptionOpen_Upload
        {
            get { return autoTranscodeDescriptionOpen_Upload; }
            set
            {
                if (autoTranscodeDescriptionOpen_Upload != value)
                {
                    autoTranscodeDescriptionOpen_Upload = value;
                    OnPropertyChanged("AutoTranscodeDescriptionOpen_Upload");
                }
            }
        }
    }
}
