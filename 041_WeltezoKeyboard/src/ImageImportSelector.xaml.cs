/*
 * Lets the user browse folders and pick image files. Each time the control becomes visible it
 * rebuilds the base directory list: My Pictures, plus every ready removable, network or CD drive.
 * Changing SelectedPath clears the listing and passes a scan of that folder to workQueue. The scan
 * posts subfolder and image entries back through the dispatcher. It drops any entry whose folder
 * is no longer SelectedPath, so a stale scan cannot fill a newer folder's list. Clicks toggle file
 * selection or open folders, and Add raises ImagesSelected with the selected paths. Paths set
 * through SelectedPath go into a back/forward history, and Back and Forward move through it
 * without adding entries.
 */
namespace Weltezo.Keyboard
{
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.IconLibrary;
    using Weltezo.General.Utilities;
    using Weltezo.General.WpfControlLibrary;
    using ThumbDBLib;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    using Microsoft.WindowsAPICodePack.Shell;

    public partial class ImageImportSelector : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// WPF shares a metadata default value among all instances, so the constructor gives each
        /// control its own collection instead of this one.
        /// </summary>
        public static readonly DependencyProperty BaseDirectoriesProperty =
            DependencyProperty.Register("BaseDirectories",
            typeof(ObservableCollection<BaseDirectoryItem>),
            typeof(ImageImportSelector),
            new UIPropertyMetadata(new ObservableCollection<BaseDirectoryItem>()));

        /// <summary>
        /// As with BaseDirectories, the constructor replaces this shared default with a collection
        /// of the control's own.
        /// </summary>
        public static readonly DependencyProperty CurrentDirectoryImagesProperty =
            DependencyProperty.Register("CurrentDirectoryImages",
            typeof(ObservableCollection<BrowserImageItem>),
            typeof(ImageImportSelector),
            new UIPropertyMetadata(new ObservableCollection<BrowserImageItem>()));

        public static readonly DependencyProperty MiniModeProperty =
            DependencyProperty.Register("MiniMode", typeof(bool), typeof(ImageImportSelector), new UIPropertyMetadata(false));

        /// <summary>
        /// Set to 0 on every folder change and recounted by the click handlers, so it reflects only
        /// items in the current listing.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsCountProperty =
            DependencyProperty.Register("SelectedItemsCount", typeof(int), typeof(ImageImportSelector), new UIPropertyMetadata(0));

        public static readonly DependencyProperty ButtonStyleProperty =
            DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(ImageImportSelector), new UIPropertyMetadata(null));

        public static readonly DependencyProperty LabelStyleProperty =
            DependencyProperty.Register("LabelStyle", typeof(Style), typeof(ImageImportSelector), new UIPropertyMetadata(null));

        /// <summary>
        /// These delegate types let PopulateDirectoryImages and AddDirectoryImage be handed to
        /// workQueue.Invoke and Dispatcher.BeginInvoke together with their arguments.
        /// </summary>
        private delegate void UriHandler(Uri selectedPath);
        private delegate void UriImageSourceHandler(Uri selectedPath, Uri imagePath, ImageSource image);

        /// <summary>
        /// Raised only from AddImagesButton_Click, and only when at least one listed file is
        /// selected.
        /// </summary>
        public event EventHandler<ImagesSelectedEventArgs> ImagesSelected;

        void RaiseImagesSelected(IEnumerable<Uri> images)
        {
            if (this.ImagesSelected != null)
            {
                this.ImagesSelected(this, new ImagesSelectedEventArgs { Images = images });
            }
        }

        /// <summary>
        /// Read and written under lock(this). The scan compares the path it was started with
        /// against SelectedPath to tell whether its results are still wanted.
        /// </summary>
        private Uri selectedPath = null;
        /// <summary>
        /// Built once in the constructor so each scan and each posted entry reuses the same
        /// delegate instance.
        /// </summary>
        private readonly UriHandler PopulateDirectoryImagesCallback;
        private readonly UriImageSourceHandler AddDirectoryImageCallback;
        private InvokeQueue workQueue = new InvokeQueue();

        /// <summary>
        /// The collections are assigned before InitializeComponent so the XAML bindings attach to
        /// this instance's collections, not the shared metadata defaults.
        /// </summary>
        public ImageImportSelector()
        {
            this.BaseDirectories = new ObservableCollection<BaseDirectoryItem>();
            this.CurrentDirectoryImages = new ObservableCollection<BrowserImageItem>();
            this.InitializeComponent();
            this.PopulateDirectoryImagesCallback = new UriHandler(PopulateDirectoryImages);
            this.AddDirectoryImageCallback = new UriImageSourceHandler(AddDirectoryImage);
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Public Fields
        public ObservableCollection<BaseDirectoryItem> BaseDirectories
        {
            get
            {
                return (ObservableCollection<BaseDirectoryItem>)GetValue(BaseDirectoriesProperty);
            }
            set
            {
                SetValue(BaseDirectoriesProperty, value);
            }
        }

        public ObservableCollection<BrowserImageItem> CurrentDirectoryImages
        {
            get
            {
                return (ObservableCollection<BrowserImageItem>)GetValue(CurrentDirectoryImagesProperty);
            }
            set
            {
                SetValue(CurrentDirectoryImagesProperty, value);
            }
        }

        public bool MiniMode
        {
            get
            {
                return (bool)GetValue(MiniModeProperty);
            }
            set
            {
                SetValue(MiniModeProperty, value);
            }
        }

        /// <summary>
        /// Assigning goes through SetSelectedPath with history recording on. Back and Forward call
        /// SetSelectedPath directly so they do not add entries.
        /// </summary>
        public Uri SelectedPath
        {
            get
            {
                lock (this)
                {
                    return this.selectedPath;
                }
            }
            set
            {
                SetSelectedPath(value, true);
            }
        }
        
        /// <summary>
        /// Uri's != compares values, so assigning an equal path does nothing: no history entry, no
        /// notification and no rescan. The flag is captured under the lock, and the follow-up work
        /// runs after the lock is released so handlers and the rescan do not run while it is held.
        /// </summary>
        private void SetSelectedPath(Uri newPath, bool addToHistory)
        {
            bool selectedPathChanged = false;
            lock (this)
            {
                if (newPath != this.selectedPath)
                {
                    var oldPath = this.selectedPath;
                    this.selectedPath = newPath;
                    selectedPathChanged = true;
                }
            }

            if (selectedPathChanged)
            {
                // A null path is never recorded, so history only ever holds real folders.
                if (addToHistory && ((newPath != null)))
                {
                    AddToHistory(newPath);
                }
                RaisePropertyChanged("SelectedPath");
                // Runs even for a null path, which clears the listing and updates the base
                // directory highlights without starting a scan.
                PopulateDirectoryImagesAsync(newPath);
            }
        }

        public int SelectedItemsCount
        {
            get
            {
                return (int)GetValue(SelectedItemsCountProperty);
            }
            set
            {
                SetValue(SelectedItemsCountProperty, value);
            }
        }

        public Style ButtonStyle
        {
            get
            {
                return (Style)GetValue(ButtonStyleProperty);
            }
            set
            {
                SetValue(ButtonStyleProperty, value);
            }
        }

        public Style LabelStyle
        {
            get
            {
                return (Style)GetValue(LabelStyleProperty);
            }
            set
            {
                SetValue(LabelStyleProperty, value);
            }
        }

        #endregion

        // ReSharper disable InconsistentNaming
        private void ImageImportSelector_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool, so Equals is used for the comparison. Only becoming
            // visible rebuilds the list, which picks up drives attached while the control was
            // hidden.
            if (Equals(e.NewValue, true))
            {
                // Cleared and rebuilt on each show, so removed drives disappear from the list.
                this.BaseDirectories.Clear();

                // My Pictures is added first, so it is the one the fallback below picks when the
                // current path is unusable.
                var pictures = new BaseDirectoryItem(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                    "Local Images", DriveType.Fixed);
                pictures.IsSelected = pictures.IsRootOf(this.SelectedPath);
                this.BaseDirectories.Add(pictures);

                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // Of the drive types, only removable, network and CD drives are offered. Fixed
                    // drives other than the pictures folder are not listed.
                    if (drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Network || drive.DriveType == DriveType.CDRom)
                    {
                        // Skips drives that cannot be read right now, such as an empty CD tray, so
                        // they never appear as tabs.
                        if (drive.IsReady)
                        {
                            
                            BaseDirectoryItem baseDirectory = new BaseDirectoryItem(drive);
                            baseDirectory.IsSelected = baseDirectory.IsRootOf(this.SelectedPath);
                            this.BaseDirectories.Add(baseDirectory);
                        }
                    }
                }

                // Falls back when there is no path, the folder is gone, or it lies outside every
                // listed base directory. First() cannot fail here because the pictures entry was
                // just added.
                if (this.SelectedPath == null || !Directory.Exists(this.SelectedPath.LocalPath) ||
                    !this.BaseDirectories.Any(drive => drive.IsRootOf(this.SelectedPath)))
                {
                    this.SelectedPath = this.BaseDirectories.First().Path;
                }
            }
        }

        /// <summary>
        /// Resets the count and the list on the calling thread before the scan is queued, so old
        /// entries never mix with new ones. It then re-marks which base directory contains the new
        /// path.
        /// </summary>
        private void PopulateDirectoryImagesAsync(Uri selectedPath)
        {
            SelectedItemsCount = 0;
            CurrentDirectoryImages.Clear();
            if (selectedPath != null)
            {
                this.workQueue.Invoke(this.PopulateDirectoryImagesCallback, selectedPath);
            }
            foreach (BaseDirectoryItem driveItem in BaseDirectories)
            {
                driveItem.IsSelected = driveItem.IsRootOf(selectedPath);
            }
        }

        /// <summary>
        /// The scan posts subfolders first, then images. Everything is inside a catch-all, so an
        /// unreadable folder simply stops the scan with whatever entries were already posted.
        /// </summary>
        private void PopulateDirectoryImages(Uri selectedPath)
        {
            try
            {
                string localPath = selectedPath.LocalPath;
                string thumbPath = Path.Combine(localPath, "thumbs.db");
                ThumbDB db = null;
                // A thumbs.db that cannot be opened leaves db null, and TryGetImage then uses its
                // other strategies.
                if (File.Exists(thumbPath))
                {
                    try
                    {
                        db = new ThumbDB(thumbPath);
                    }
                    catch
                    { db = null; }
                }
                IEnumerable<string> directoryEntries = Directory.GetDirectories(localPath);
                foreach (var entry in directoryEntries)
                {
                    var attributes = File.GetAttributes(entry);
                    // Hidden and system folders are left out of the listing.
                    if ((attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                    {
                        // Unlike the file loop below, this loop does not break when the selection
                        // moves on; it only stops posting.
                        if (selectedPath == SelectedPath)
                        {
                            // A null image tells AddDirectoryImage to create a directory entry.
                            this.Dispatcher.BeginInvoke(this.AddDirectoryImageCallback, DispatcherPriority.Background, selectedPath, new Uri(entry), null);
                        }
                    }
                }

                IEnumerable<string> imageFiles = Directory.GetFiles(localPath);
                foreach (var file in imageFiles)
                {
                    // Ends the file loop as soon as the user has moved to another folder, saving
                    // thumbnail work that would be discarded.
                    if (selectedPath != SelectedPath) break;

                    // Lower-casing makes the match case-insensitive, so "PHOTO.JPG" matches
                    // ".jpg". Files with other extensions match no case and are skipped.
                    switch (Path.GetExtension(file).ToLower())
                    {
                        case ".bmp":
                        case ".dib":
                        case ".jpg":
                        case ".jpeg":
                        case ".jpe":
                        case ".jfif":
                        case ".gif":
                        case ".tif":
                        case ".tiff":
                        case ".png":
                        case ".ico":
                            // The masked attribute value is never negative, so <= 0 means neither
                            // the Hidden nor the System flag is set.
                            if ((File.GetAttributes(file) & (FileAttributes.Hidden | FileAttributes.System)) <= 0)
                            {
                                Uri path = new Uri(file);
                                // Files for which no preview can be produced are not listed at
                                // all.
                                var image = this.TryGetImage(path, db);
                                if (image != null)
                                {
                                    if (selectedPath == SelectedPath)
                                    {
                                        this.Dispatcher.BeginInvoke(this.AddDirectoryImageCallback, DispatcherPriority.Background, selectedPath, path, image);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch 
            { }
        }

        /// <summary>
        /// Tries three sources in order: the shell thumbnail when the Windows API Code Pack reports
        /// platform support, then the thumbs.db entry, then decoding the file itself. When
        /// thumbs.db is open but has no entry for this file, the method returns null. Every failure
        /// also ends in null.
        /// </summary>
        private ImageSource TryGetImage(Uri file, ThumbDB thumbDb)
        {
            try
            {
                if (ShellObject.IsPlatformSupported)
                {
                    // The shell call is marshalled to the dispatcher thread with a one-second
                    // limit. If it does not finish in time, Invoke returns null and the cast
                    // yields null.
                    return this.Dispatcher.Invoke(
                        new Func<ImageSource>(() =>
                        {
                            try
                            {
                                var shellObject = ShellObject.FromParsingName(file.LocalPath);
                                // Requests an actual thumbnail rather than letting the shell
                                // substitute the file-type icon.
                                shellObject.Thumbnail.FormatOption = ShellThumbnailFormatOption.ThumbnailOnly;
                                return shellObject.Thumbnail.BitmapSource;
                            }
                            catch { }
                            return null;
                        }), TimeSpan.FromMilliseconds(1000)) as ImageSource;
                       }
                else if (thumbDb != null)
                {
                    // thumbs.db entries are looked up by file name only, without the folder path.
                    byte[] imageBytes = thumbDb.GetThumbData(Path.GetFileName(file.LocalPath));
                    if (imageBytes != null)
                    {
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        // DelayCreation postpones decoding until the image is first used. Freezing
                        // the image makes it usable from threads other than the one that built it.
                        image.CreateOptions = BitmapCreateOptions.DelayCreation;
                        image.CacheOption = BitmapCacheOption.Default;
                        image.StreamSource = new MemoryStream(imageBytes);
                        image.EndInit();
                        image.Freeze();
                        return image;
                    }
                }
                else
                {
                    BitmapImage image = new BitmapImage();
                    RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
                    image.BeginInit();
                    // Decodes at 200 pixels wide, with height scaled to keep the aspect ratio.
                    // This keeps memory small for large photos shown only as previews.
                    image.DecodePixelWidth = 200;
                    image.CreateOptions = BitmapCreateOptions.DelayCreation;
                    image.CacheOption = BitmapCacheOption.Default;
                    image.UriSource = file;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Runs on the dispatcher from BeginInvoke. It checks staleness again because posts queued
        /// before a folder change may arrive after it.
        /// </summary>
        private void AddDirectoryImage(Uri selectedPath, Uri imagePath, ImageSource image)
        {
            // Entries posted by a scan of a folder the user has already left are discarded here.
            if (selectedPath == SelectedPath)
            {
                if (image != null)
                {
                    this.CurrentDirectoryImages.Add(new BrowserImageItem(imagePath, image));
                }
                else
                {
                    // The one-argument constructor marks the item as a directory.
                    this.CurrentDirectoryImages.Add(new BrowserImageItem(imagePath));
                }
            }
        }

        /// <summary>
        /// A single click on a folder opens it. A click on a file toggles that file's selection and
        /// recounts the selected items.
        /// </summary>
        private void ImageFileBrowserList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (IsVisible)
                {
                    ListBoxItem containerItem = VisualTreeHelperExtended.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
                    if ((containerItem != null) && (containerItem.DataContext is BrowserImageItem))
                    {
                        BrowserImageItem model = (BrowserImageItem)containerItem.DataContext;
                        if (model.IsDirectory)
                        {
                            this.SelectedPath = model.ImagePath;
                        }
                        else
                        {
                            model.IsSelected ^= true;
                            // Counted from the whole listing rather than adjusted by one, so the
                            // count cannot drift from the items' flags.
                            this.SelectedItemsCount = this.CurrentDirectoryImages.Where(image => image.IsSelected).Count();
                        }
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// A double click on a file selects only that file and runs the Add action, so it is
        /// imported immediately. Double clicks on folders are marked handled and do nothing more.
        /// </summary>
        private void ImageFileBrowserList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ListBoxItem containerItem = VisualTreeHelperExtended.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
                if ((containerItem != null) && (containerItem.DataContext is BrowserImageItem))
                {
                    BrowserImageItem model = (BrowserImageItem)containerItem.DataContext;
                    if (!model.IsDirectory)
                    {
                        foreach (BrowserImageItem image in this.CurrentDirectoryImages)
                        {
                            image.IsSelected = (image == model);
                        }
                        this.AddImagesButton_Click(sender, e);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Clicking a base directory tab jumps to its root, recording it in history like any other
        /// navigation.
        /// </summary>
        private void DriveTabs_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ListBoxItem containerItem = VisualTreeHelperExtended.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
                if ((containerItem != null) && (containerItem.DataContext is BaseDirectoryItem))
                {
                    BaseDirectoryItem model = (BaseDirectoryItem)containerItem.DataContext;
                    this.SelectedPath = model.Path;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Raises ImagesSelected with the paths of the selected files, then clears their selection.
        /// ToList gives handlers a fixed snapshot instead of a query over the live collection.
        /// </summary>
        private void AddImagesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedImages = this.CurrentDirectoryImages.Where(item => item.IsSelected).ToList();
                this.SelectedItemsCount = selectedImages.Count();
                if (this.SelectedItemsCount > 0)
                {
                    this.RaiseImagesSelected(selectedImages.Select(model => model.ImagePath).ToList());
                    foreach (BrowserImageItem model in selectedImages)
                    {
                        model.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Moves to the parent folder; for example C:\Pics\Trips becomes C:\Pics. At a root such as
        /// C:\, GetDirectoryName returns null and the path stays put. A null SelectedPath throws,
        /// and the exception is logged.
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var newPath = Path.GetDirectoryName(this.SelectedPath.LocalPath);
                if (!string.IsNullOrEmpty(newPath) && Directory.Exists(newPath))
                {
                    this.SelectedPath = new Uri(newPath);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        //The following functions mimic history navigation 
        protected int PathHistoryPosition = 0;
        /// <summary>
        /// PathHistoryPosition is the index of the current entry. Entries after it are the forward
        /// history.
        /// </summary>
        protected List<Uri> PathHistory = new List<Uri>();

        /// <summary>
        /// Discards the forward entries after the current position, then appends the new path and
        /// makes it current. For example, with [A, B, C] at position 0, adding D gives currentpos 1
        /// and historypos 2. RemoveRange(1, 2) drops B and C, leaving [A, D] at position 1.
        /// </summary>
        private void AddToHistory(Uri newPath)
        {
            try
            {
                int currentpos = this.PathHistoryPosition + 1;
                int historypos = this.PathHistory.Count - currentpos;
                // When the current entry is last, historypos is 0 and nothing is removed. On an
                // empty list, historypos is -1.
                if (currentpos > 0 && historypos > 0)
                {
                    this.PathHistory.RemoveRange(currentpos, this.PathHistory.Count - currentpos);
                }
                this.PathHistory.Add(newPath);
                PathHistoryPosition = this.PathHistory.Count - 1;
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Steps back one entry and shows it without recording it, so Forward can still return.
        /// Position 0 means there is nothing earlier.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.PathHistoryPosition > 0)
                {
                    this.PathHistoryPosition--;
                    SetSelectedPath(this.PathHistory[this.PathHistoryPosition], false);

                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Steps forward only while later entries remain. They survive until the next recorded
        /// navigation truncates them.
        /// </summary>
        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.PathHistoryPosition < (this.PathHistory.Count - 1))
                {
                    this.PathHistoryPosition++;
                    SetSelectedPath(this.PathHistory[this.PathHistoryPosition], false);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }
    }

    public class ImagesSelectedEventArgs
        : EventArgs
    {
        public IEnumerable<Uri> Images { get; set; }
    }

    /// <summary>
    /// One row of the listing: either an image file with its preview or a subfolder. The
    /// constructor used decides which.
    /// </summary>
    public class BrowserImageItem : ViewModelBase
    {
        public BrowserImageItem(Uri path, ImageSource imageSource)
        {
            this.imagePath = path;
            this.image = imageSource;
            this.IsDirectory = false;
        }

        public BrowserImageItem(Uri path)
        {
            this.imagePath = path;
            this.image = null;
            this.IsDirectory = true;
        }

        private Uri imagePath;
        public Uri ImagePath
        {
            get { return this.imagePath; }
        }

        private ImageSource image;
        public ImageSource ImagePreview
        {
            get { return this.image; }
            set { this.image = value; }
        }

        public bool IsDirectory { get; set; }

        /// <summary>
        /// Shows the name without its extension. When that is empty, as for a file named
        /// ".profile", it falls back to the full file name.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var fileName = Path.GetFileNameWithoutExtension(this.ImagePath.LocalPath);
                if (string.IsNullOrEmpty(fileName))
                {
                    return Path.GetFileName(this.ImagePath.LocalPath);
                }
                else
                {
                    return fileName;
                }
            }
        }

        private bool isSelected;
        /// <summary>
        /// PropertyChanged is raised only on a real change, so repeated writes of the same value do
        /// not notify.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (value != this.isSelected)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
