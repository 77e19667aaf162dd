/*
 * Browses local media files and uploads the selected ones to media servers through a
 * MediaController, for touch screens driven by a menu system. Routed commands from the template go
 * to handlers that either change the view model or call the controller. Menu properties arrive
 * through OnPropertiesChanged and OnPropertyChanged, which move to the UI thread first. Assigning
 * Media hooks the controller's upload events and starts two timers: one refreshes the selected
 * servers every 30 seconds, the other rescans the file system every second. Server queries go
 * through serverInfoQueue, and their results are posted back to the dispatcher before they touch
 * the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan.Media;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers.Media;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// The "MediaBrowser" name used here is also the provider name passed to RegisterProvider and
	/// the prefix of every event registered in RegisterInterfaces.
	/// </summary>
	[LayoutControl("MediaBrowser")]
	[MenuProvider("MediaBrowser")]
	public class MediaBrowserControl : SkinableScreenControl
	{
		/// <summary>
		/// The default style key makes the control use the style keyed to its own type. The class
		/// handler is registered once for the type and receives SelectionChanged bubbling up from
		/// any selector inside any instance.
		/// </summary>
		static MediaBrowserControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof (MediaBrowserControl), new FrameworkPropertyMetadata(typeof (MediaBrowserControl)));

			EventManager.RegisterClassHandler(typeof (MediaBrowserControl), ListBox.SelectionChangedEvent, new SelectionChangedEventHandler(OnListBoxSelectionChanged));
		}

		/// <summary>
		/// The view model is created first, so it becomes the DataContext before any binding
		/// evaluates. Both timers are created here but not started; they start only when a
		/// MediaController is assigned through Media.
		/// </summary>
		public MediaBrowserControl()
		{
			ViewModel = new MediaBrowserViewModel();
			RegisterInterfaces();

			CommandBindings.Add(new CommandBinding(SelectItem, SelectItem_Executed));
			CommandBindings.Add(new CommandBinding(Upload, Upload_Executed));
			CommandBindings.Add(new CommandBinding(CloseUploadScreen, CloseUploadScreen_Executed));
			CommandBindings.Add(new CommandBinding(OpenUploadScreen, OpenUploadScreen_Executed));
			CommandBindings.Add(new CommandBinding(ToggleSkipServer, ToggleSkipServer_Executed));
			CommandBindings.Add(new CommandBinding(ToggleLowPriority, ToggleLowPriority_Executed));
			CommandBindings.Add(new CommandBinding(ToggleAutoTranscode, ToggleAutoTranscode_Executed));
			CommandBindings.Add(new CommandBinding(Back, Back_Executed));
			CommandBindings.Add(new CommandBinding(Clear, Clear_Executed));
			CommandBindings.Add(new CommandBinding(SetCurrentPath, SetCurrentPath_Executed));
			CommandBindings.Add(new CommandBinding(SelectServer, SelectServer_Executed));
			CommandBindings.Add(new CommandBinding(SelectAllServers, SelectAllServers_Executed));
			CommandBindings.Add(new CommandBinding(RefreshServers, RefreshServers_Executed));
			CommandBindings.Add(new CommandBinding(AddBank, AddBank_Executed));
			CommandBindings.Add(new CommandBinding(CloseBankPopup, CloseBankPopup_Executed));
			CommandBindings.Add(new CommandBinding(SelectBank, SelectBank_Executed));

			pollMediaServerInfoTimer = new DispatcherTimer();
			pollMediaServerInfoTimer.Interval = TimeSpan.FromSeconds(30);
			pollMediaServerInfoTimer.Tick += OnPollMediaServers_Tick;

			pollFileSystemTimer = new DispatcherTimer();
			pollFileSystemTimer.Interval = TimeSpan.FromSeconds(1);
			pollFileSystemTimer.Tick += OnPollFileSystem_Tick;
		}

		#region Commands

		public static RoutedUICommand Upload = new RoutedUICommand("Upload", "Upload", typeof(MediaBrowserControl));
		public static RoutedUICommand OpenUploadScreen = new RoutedUICommand("OpenUploadScreen", "OpenUploadScreen", typeof(MediaBrowserControl));
		public static RoutedUICommand CloseUploadScreen = new RoutedUICommand("CloseUploadScreen", "CloseUploadScreen", typeof(MediaBrowserControl));
		public static RoutedUICommand ToggleSkipServer = new RoutedUICommand("ToggleSkipServer", "ToggleSkipServer", typeof(MediaBrowserControl));
		public static RoutedUICommand ToggleLowPriority = new RoutedUICommand("ToggleLowPriority", "ToggleLowPriority", typeof(MediaBrowserControl));
		public static RoutedUICommand ToggleAutoTranscode = new RoutedUICommand("ToggleAutoTranscode", "ToggleAutoTranscode", typeof(MediaBrowserControl));
		public static RoutedUICommand SelectItem = new RoutedUICommand("SelectItem", "SelectItem", typeof(MediaBrowserControl));
		public static RoutedUICommand Back = new RoutedUICommand("Back", "Back", typeof(MediaBrowserControl));
		public static RoutedUICommand Clear = new RoutedUICommand("Clear", "Clear", typeof(MediaBrowserControl));
		public static RoutedUICommand SetCurrentPath = new RoutedUICommand("SetCurrentPath", "SetCurrentPath", typeof(MediaBrowserControl));
		public static RoutedUICommand SelectServer = new RoutedUICommand("SelectServer", "SelectServer", typeof(MediaBrowserControl));
		public static RoutedUICommand SelectAllServers = new RoutedUICommand("SelectAllServers", "SelectAllServers", typeof(MediaBrowserControl));
		public static RoutedUICommand RefreshServers = new RoutedUICommand("RefreshServers", "RefreshServers", typeof(MediaBrowserControl));
		public static RoutedUICommand AddBank = new RoutedUICommand("Add Bank", "AddBank", typeof(MediaBrowserControl));
		public static RoutedUICommand CloseBankPopup = new RoutedUICommand("Close Bank Popup", "CloseBankPopup", typeof(MediaBrowserControl));
		public static RoutedUICommand SelectBank = new RoutedUICommand("Select Bank", "SelectBank", typeof(MediaBrowserControl));

		#endregion

		#region Menu

		/// <summary>
		/// The Provider setter disposes the current provider before replacing it, so assigning null
		/// in Dispose releases the menu registration.
		/// </summary>
		protected ActionProvider actionProvider = new ActionProvider();
		protected ActionProvider Provider
		{
			get
			{
				return actionProvider;
			}
			set
			{
				if (actionProvider != null)
				{
					actionProvider.Dispose();
				}
				actionProvider = value;
			}
		}

		/// <summary>
		/// Registers this control under "MediaBrowser" and declares the events it later raises with
		/// ContextExecutor.BeginFireEvent. The names passed there must match these strings exactly.
		/// </summary>
		private void RegisterInterfaces()
		{
			Provider.RegisterProvider(this, "MediaBrowser");

			Provider.TryRegisterEvent("MediaBrowser.AddBank");
			Provider.TryRegisterEvent("MediaBrowser.SetUploadPriority");
			Provider.TryRegisterEvent("MediaBrowser.SetAutoTranscode");
			Provider.TryRegisterEvent("MediaBrowser.SetCurrentPath");
			Provider.TryRegisterEvent("MediaBrowser.SetServerSelection");
		}

		#endregion

		/// <summary>
		/// The setter also sets DataContext, so bindings always follow the current view model.
		/// Assigning the same instance does nothing, and assigning null clears DataContext.
		/// </summary>
		private MediaBrowserViewModel viewModel = null;
		public MediaBrowserViewModel ViewModel
		{
			get
			{
				return viewModel;
			}
			set
			{
				if (viewModel != value)
				{
					viewModel = value;
					this.DataContext = value;
				}
			}
		}

		private MediaController mediaController = null;
		/// <summary>
		/// Filling is true while a command handler changes the folder or the selection. The
		/// SelectionChanged events raised as the lists refill are then ignored instead of being fed
		/// back into SelectFiles.
		/// </summary>
		private bool Filling = false;
		/// <summary>
		/// Set when Media is assigned during an upload in progress. The next upload info update
		/// rebuilds the server selection from that upload and then clears the flag, so this happens
		/// only once.
		/// </summary>
		private bool FillSelectedServersFromUploadData = false;

		/// <summary>
		/// The order matters here. Popups are closed while ViewModel still exists, because
		/// CloseAllPopups dereferences it. The timers are nulled before Media is set to null, so
		/// the Media setter skips them and only unhooks the controller events. The server selection
		/// is sent to the menu before the view model is disposed.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			this.CloseAllPopups();

			if (pollMediaServerInfoTimer != null)
			{
				pollMediaServerInfoTimer.Stop();
				pollMediaServerInfoTimer.Tick -= OnPollMediaServers_Tick;
				pollMediaServerInfoTimer = null;
			}

			if (pollFileSystemTimer != null)
			{
				pollFileSystemTimer.Stop();
				pollFileSystemTimer.Tick -= OnPollFileSystem_Tick;
				pollFileSystemTimer = null;
			}

			this.serverInfoQueue.Dispose();
			this.Media = null;

			// Wipe the ViewModel
			if(ViewModel != null)
			{
				ContextExecutor.BeginFireEvent("MediaBrowser.SetServerSelection", new ActionParameter("Selection", ViewModel.GetServerSelection()));

				ViewModel.Dispose();
			}
			this.ViewModel = null;

			// Dispose of relevant bits
			this.Provider = null;
		}

		/// <summary>
		/// When called off the UI thread, this method re-posts itself asynchronously and returns.
		/// Properties that are not present in the bag leave the current state untouched.
		/// </summary>
		protected override void OnPropertiesChanged()
		{
			if(Dispatcher.CheckAccess())
			{
				base.OnPropertiesChanged();

				if(this.Properties != null)
                {
					ActionParameter property;

					if(this.Properties.TryGetValue("UploadInProgress", out property))
                    {
						// The value must be a boxed bool; any other type throws
						// InvalidCastException.
						bool uploading = (bool)property.Value;

						ViewModel.UploadInProgress = uploading;

						// Server polling pauses for the length of an upload and resumes when the
						// property turns false. This happens only while a timer exists, that is,
						// before Dispose.
						if(pollMediaServerInfoTimer != null)
                        {
							if(uploading)
                            {
								pollMediaServerInfoTimer.Stop();
							}
							else
                            {
								pollMediaServerInfoTimer.Start();
							}
						}
					}

					// Assigning through the Media property, not the field, is what hooks the
					// controller's events and starts the timers.
					if (this.Properties.TryGetValue("MediaController", out property))
					{
						this.Media = (MediaController)property.Value;
					}
				}
			}
			else
			{
				Dispatcher.BeginInvoke(new Action(OnPropertiesChanged));
			}
		}

		protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
		{
			if (Dispatcher.CheckAccess())
			{
				base.OnPropertyChanged(e);

				// It's a curious compromise: we store the current path locally
				// in the ViewModel, and then create processLocal Actions on the path
				// to store state in the menu: here we can pick up those changes
				if (e.Author != Menus.Property.MenuPropertyAuthorCredentials.Owner)
				{
					// Each case casts NewValue directly, so the menu must send a bool for
					// LowPriority and AutoTranscode, a string for ActiveWindowId and CurrentPath,
					// and a Dictionary<string, string> for ServerSelection.
					switch (e.PropertyId)
					{
						case "LowPriority": ViewModel.LowPriority = (bool)e.NewValue; break;
						case "AutoTranscode": ViewModel.AutoTranscode = (bool)e.NewValue; break;
						// Switching to any window other than "Windows.MediaBrowser" closes the
						// bank selection popups, so none is left open behind another screen.
						case "ActiveWindowId": if ((string)e.NewValue != "Windows.MediaBrowser") this.CloseAllPopups(); break;
						case "CurrentPath": ViewModel.CurrentPath = (string)e.NewValue; break;
						case "ServerSelection": 
							if(e.NewValue != null)
                            {
								ViewModel.SetServerSelection((Dictionary<string, string>)e.NewValue);
							}
							break;
					}
				}
			}
			else
			{
				// Try executing this method on the Dispatcher so we don't get UI thread exceptions
				Dispatcher.BeginInvoke(new Action(() => this.OnPropertyChanged(e)));
			}
		}

		/// <summary>
		/// Nothing happens if the same controller is assigned again. On a change, the old
		/// controller's four events are unhooked and both timers stopped. The new controller is
		/// then hooked and the timers restarted. Finally the view model gets the controller, the
		/// server list is refilled with the bank selection cleared, and the flag is armed if an
		/// upload is already running. Assigning null leaves both timers stopped.
		/// </summary>
		public MediaController Media
		{
			get { return mediaController; }
			set
			{
				if (mediaController != value)
				{
					if (mediaController != null)
					{
						mediaController.UploadComplete -= OnUploadComplete;
						mediaController.UploadMediaInfoChanged -= OnMediaUploadInformationUpdated;
						mediaController.UploadCancelled -= OnUploadCancelled;
						mediaController.MediaBankAdded -= OnMediaBankAdded;

						if(pollMediaServerInfoTimer != null)
                        {
							pollMediaServerInfoTimer.Stop();
						}

						if(pollFileSystemTimer != null)
                        {
							pollFileSystemTimer.Stop();
						}
					}

					mediaController = value;

					if (mediaController != null)
					{
						mediaController.UploadComplete += OnUploadComplete;
						mediaController.UploadMediaInfoChanged += OnMediaUploadInformationUpdated;
						mediaController.UploadCancelled += OnUploadCancelled;
						mediaController.MediaBankAdded += OnMediaBankAdded;

						if (pollMediaServerInfoTimer != null)
						{
							pollMediaServerInfoTimer.Start();
						}

						if (pollFileSystemTimer != null)
						{
							pollFileSystemTimer.Start();
						}
					}

					if (ViewModel != null)
					{
						ViewModel.Media = value;
						this.FillMediaServersAsync(true);
						this.FillSelectedServersFromUploadData = ViewModel.UploadInProgress;
					}
				}
			}
		}

		/// <summary>
		/// GetAvailableMediaServers runs inside the queued action, and its result is applied with
		/// Dispatcher.InvokeAsync because FillMediaServers updates bound collections. The same key
		/// 0 is used by every server query in this control. Media is read when the action runs, not
		/// when it is queued, so a controller removed in the meantime means nothing is filled.
		/// </summary>
		public void FillMediaServersAsync(bool clearBankSelection)
        {
			this.serverInfoQueue.UniqueInvoke(0, new Action(() =>
			{
				// Call to Media to fill the viewmodel providers
				if (Media != null)
				{
					IEnumerable<MediaServerInformation> servers = Media.GetAvailableMediaServers(null);

					Dispatcher.InvokeAsync(new Action(() =>
					{
						ViewModel.FillMediaServers(servers, clearBankSelection);
					}));
				}
			}));
		}

		public void UpdateSelectedMediaServersAsync()
        {
			// ToList takes a snapshot on the calling thread, so the queued action receives a fixed
			// list instead of reading the view model's live collection. When no server is
			// selected, nothing is queued.
			IEnumerable<string> selectedServers = ViewModel.SelectedServers.ToList();

			if(selectedServers.Any())
            {
				this.serverInfoQueue.UniqueInvoke(0, new Action<IEnumerable<string>>((s) =>
				{
					// Call to Media to fill the viewmodel providers
					if (Media != null)
					{
						IEnumerable<MediaServerInformation> servers = Media.GetAvailableMediaServers(s);

						Dispatcher.InvokeAsync(new Action(() =>
						{
							ViewModel.UpdateMediaServers(servers);
						}));
					}
				}), selectedServers);
			}
		}

		private void OnMediaUploadInformationUpdated(object sender, MediaUploadEventArgs args)
		{
			this.MediaUploadInformationUpdated(args.Information);
		}

		/// <summary>
		/// The off-thread branch uses the blocking Dispatcher.Invoke, so the controller's raising
		/// thread waits until the view model has been synced.
		/// </summary>
		private void MediaUploadInformationUpdated(MediaUploadData info)
        {
			if (Dispatcher.CheckAccess())
			{
				if(ViewModel != null)
                {
					ViewModel.SyncUploadModels(info);

					if (FillSelectedServersFromUploadData)
					{
						FillSelectedServersFromUploadData = false;

						// We've just resumed an upload: fill the selected servers
						ViewModel.SelectedServers.Clear();

						// The keys of ServerUploadStatuses serve as server ids. For example, a
						// resumed upload to servers "s1" and "s2" leaves SelectedServers holding
						// exactly {"s1", "s2"}.
						foreach (string id in info.ServerUploadStatuses.Keys)
						{
							ViewModel.SelectedServers.Add(id);
						}

						ViewModel.RefreshMediaServers(false);
					}
				}
			}
			else
			{
				Dispatcher.Invoke(new Action<MediaUploadData>(i =>
				{
					MediaUploadInformationUpdated(i);
				}), info);
			}
		}

		/// <summary>
		/// A completed upload clears the file selection and keeps the server selection, ready for
		/// the next upload to the same servers.
		/// </summary>
		private void OnUploadComplete(object sender, EventArgs args)
		{
			this.UploadComplete(false, true);
		}

		/// <summary>
		/// A cancelled upload keeps both selections, so the user can retry without picking files
		/// again.
		/// </summary>
		private void OnUploadCancelled(object sender, EventArgs args)
        {
			this.UploadComplete(false, false);
        }

		/// <summary>
		/// Both callers pass false for clearServerSelection. Either way, the server list is
		/// refilled afterwards without clearing the bank choices.
		/// </summary>
		private void UploadComplete(bool clearServerSelection, bool clearFileSelection)
		{
			if (Dispatcher.CheckAccess())
			{
				if(clearServerSelection)
                {
					ViewModel.ClearServerSelection();
                }

				if(clearFileSelection)
                {
					ViewModel.ClearFileSelection();
                }

				this.FillMediaServersAsync(false);
			}
			else
			{
				Dispatcher.Invoke(new Action<bool, bool>((s, f) =>
				{
					this.UploadComplete(s, f);
				}), clearServerSelection, clearFileSelection);
			}
		}

		/// <summary>
		/// When the controller reports a new bank, the servers are refilled while the chosen banks
		/// are kept.
		/// </summary>
		private void OnMediaBankAdded(object sender, EventArgs args)
		{
			this.FillMediaServersAsync(false);
		}

		private DispatcherTimer pollMediaServerInfoTimer = null;
		private DispatcherTimer pollFileSystemTimer = null;
		private InvokeQueue serverInfoQueue = new InvokeQueue();

		/// <summary>
		/// This refreshes only the selected servers; when none is selected, the tick does nothing.
		/// </summary>
		private void OnPollMediaServers_Tick(object sender, EventArgs args)
		{
			UpdateSelectedMediaServersAsync();
		}

		/// <summary>
		/// DispatcherTimer already ticks on the UI thread. InvokeAsync therefore defers the rescan
		/// to a later dispatcher pass instead of running it inside the tick.
		/// </summary>
		private void OnPollFileSystem_Tick(object sender, EventArgs args)
		{
			Dispatcher.InvokeAsync(() => 
			{
				ViewModel.Fill();
			});
		}

		/// <summary>
		/// Events whose original source is not a SelectionArea are ignored, as are all events while
		/// Filling is set. If the left mouse button is still held, the unordered SelectedItems are
		/// used as a preview. Otherwise OrderedSelectedItems gives the final selection. Every item
		/// must be a MediaFileViewModel or the cast throws. The HashSet drops duplicate paths.
		/// </summary>
		private static void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MediaBrowserControl control = sender as MediaBrowserControl;
			SelectionArea area = e.OriginalSource as SelectionArea;

			if(control != null && area != null)
            {
				if (!control.Filling)
				{
					bool preview = Mouse.LeftButton == MouseButtonState.Pressed;

					HashSet<string> selection = new HashSet<string>(preview ? area.SelectedItems.Cast<MediaFileViewModel>().Select(m => m.ItemPath) : area.OrderedSelectedItems.Cast<MediaFileViewModel>().Select(m => m.ItemPath));

					control.SelectSourceFiles(selection, preview);
				}
			}
		}

		/// <summary>
		/// Marshals to the UI thread with the blocking Dispatcher.Invoke, so the caller returns
		/// only after the view model has applied the selection.
		/// </summary>
		public void SelectSourceFiles(HashSet<string> filesToSelect, bool preview)
		{
			if (Dispatcher.CheckAccess())
			{
				if (ViewModel != null)
				{
					ViewModel.SelectFiles(filesToSelect, preview);
				}
			}
			else
			{
				Dispatcher.Invoke((Action<HashSet<string>, bool>)((f, p) => 
				{
					ViewModel.SelectFiles(f, p);
				}), filesToSelect, preview);
			}
		}

		/// <summary>
		/// Nothing happens without selected files. With no upload running, a new upload starts only
		/// when at least one server is selected. Each selected server maps its id to its name and
		/// chosen bank; for example, server "s1" named "Main" with bank "B2" becomes {"s1":
		/// ["Main", "B2"]}. During an upload, the files are appended to it instead and the upload
		/// screen is shown.
		/// </summary>
		private void Upload_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if(ViewModel.SelectedFiles.Any())
			{
				if (!ViewModel.UploadInProgress)
				{
					if (ViewModel.SelectedServers.Any())
					{
						Dictionary<string, string[]> selectedServers = ViewModel.MediaServers.Where(s => s.IsSelected).ToDictionary(s => s.Id, s => new string[] { s.Name, s.SelectedBank });

						Media.UploadMediaFiles(ViewModel.SelectedFiles.ToList(), selectedServers);
					}
				}
				else
				{
					Media.AddFilesToUpload(ViewModel.SelectedFiles.ToList());
					ViewModel.ShowUploadScreen = true;
				}
			}
		}

		private void OpenUploadScreen_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ViewModel.ShowUploadScreen = true;
		}

		/// <summary>
		/// The parameter must be a bool. True cancels the current upload and leaves the screen
		/// open. False clears the file selection and hides the screen.
		/// </summary>
		private void CloseUploadScreen_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			bool cancel = (bool)e.Parameter;

			if (cancel)
			{
				Media.CancelCurrentUpload();
				return;
			}

			ViewModel.ClearFileSelection();

			ViewModel.ShowUploadScreen = false;
		}

		/// <summary>
		/// The parameter is the upload row, and its Id is passed to the controller. Any other
		/// parameter type is ignored.
		/// </summary>
		private void ToggleSkipServer_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MediaUploadViewModel uploadModel = e.Parameter as MediaUploadViewModel;

			if (uploadModel != null)
			{
				Media.ToggleSkipServer(uploadModel.Id);
			}
		}

		/// <summary>
		/// The priority event fires only while an upload is running, carrying the view model's
		/// current LowPriority value.
		/// </summary>
		private void ToggleLowPriority_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if(ViewModel.UploadInProgress)
            {
				ContextExecutor.BeginFireEvent("MediaBrowser.SetUploadPriority", new ActionParameter("UploadPriority", ViewModel.LowPriority));
			}
		}

		/// <summary>
		/// Unlike priority, this event fires whether or not an upload is running.
		/// </summary>
		private void ToggleAutoTranscode_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ContextExecutor.BeginFireEvent("MediaBrowser.SetAutoTranscode", new ActionParameter("AutoTranscode", ViewModel.AutoTranscode));
		}

		/// <summary>
		/// Filling suppresses the selection events raised while the view model reloads. The finally
		/// block resets it even if a step throws. A media item parameter reports its path to the
		/// menu and is then selected. The string "All" selects every file, and any other parameter
		/// does nothing.
		/// </summary>
		private void SelectItem_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
            {
				this.Filling = true;

				if (e.Parameter is MediaItemViewModel model)
				{
					ContextExecutor.BeginFireEvent("MediaBrowser.SetCurrentPath", new ActionParameter("Path", model.ItemPath));
					ViewModel.SelectMediaItem(model);
				}
				else if(e.Parameter is string && (string)e.Parameter == "All")
                {
					ViewModel.SelectAllFiles();
                }
			}
			finally
            {
				this.Filling = false;
			}
		}

		/// <summary>
		/// The same Filling guard applies while moving up one folder refills the lists.
		/// </summary>
		private void Back_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
            {
				this.Filling = true;
				ViewModel.CurrentPathUpOne();
			}
			finally
            {
				this.Filling = false;
			}
		}

		private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ViewModel.ClearFileSelection();
		}

		/// <summary>
		/// "documents", "pictures" and "videos" switch to the controller's matching folder and
		/// reload it. Any other string leaves the path unchanged but still reports the current path
		/// to the menu. A non-string parameter does nothing.
		/// </summary>
		private void SetCurrentPath_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				this.Filling = true;

				string location = e.Parameter as string;

				if (location != null)
				{
					switch (location)
					{
						case "documents": ViewModel.CurrentPath = Media.MyDocumentsPath; ViewModel.RefreshFoldersAndFiles(); break;
						case "pictures": ViewModel.CurrentPath = Media.MyPicturesPath; ViewModel.RefreshFoldersAndFiles(); break;
						case "videos": ViewModel.CurrentPath = Media.MyVideosPath; ViewModel.RefreshFoldersAndFiles(); break;
					}

					// Fire back up the Menu
					ContextExecutor.BeginFireEvent("MediaBrowser.SetCurrentPath", new ActionParameter("Path", ViewModel.CurrentPath));
				}
			}
			finally
			{
				this.Filling = false;
			}
		}

		/// <summary>
		/// Toggles a single server by Id; a parameter that is not a server view model is ignored.
		/// </summary>
		private void SelectServer_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MediaServerViewModel model = e.Parameter as MediaServerViewModel;

			if(model != null)
			{
				ViewModel.ToggleServerSelection(model.Id);
			}
		}

		private void SelectAllServers_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ViewModel.ToggleAllServerSelection();
		}

		/// <summary>
		/// The poll timer is stopped so that no periodic refresh runs alongside the manual one. It
		/// restarts only after the result has been applied on the UI thread; when Media is null, no
		/// result arrives and the timer is not restarted here.
		/// </summary>
		private void RefreshServers_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (pollMediaServerInfoTimer != null)
			{
				pollMediaServerInfoTimer.Stop();
			}

			this.serverInfoQueue.UniqueInvoke(0, new Action(() =>
			{
				// Call to Media to fill the viewmodel providers
				if (Media != null)
				{
					IEnumerable<MediaServerInformation> servers = Media.GetAvailableMediaServers(null);

					Dispatcher.InvokeAsync(new Action(() =>
					{
						ViewModel.FillMediaServers(servers, false);

						if (pollMediaServerInfoTimer != null)
						{
							pollMediaServerInfoTimer.Start();
						}
					}));
				}
			}));
		}

		/// <summary>
		/// Only raises the menu event with the server's Id; the server list is refilled when the
		/// controller later raises MediaBankAdded.
		/// </summary>
		private void AddBank_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MediaServerViewModel model = e.Parameter as MediaServerViewModel;

			if(model != null)
            {
				ContextExecutor.BeginFireEvent("MediaBrowser.AddBank", new ActionParameter("ServerId", model.Id));
			}
		}

		/// <summary>
		/// Closes the bank popup of one server, identified by its Id.
		/// </summary>
		private void CloseBankPopup_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MediaServerViewModel model = e.Parameter as MediaServerViewModel;

			if (model != null)
			{
				ViewModel.CloseBankSelectionPopup(model.Id);
			}
		}

		/// <summary>
		/// The bank is identified by the server id it belongs to and its name.
		/// </summary>
		private void SelectBank_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			MediaServerBankViewModel model = e.Parameter as MediaServerBankViewModel;

			if (model != null)
			{
				ViewModel.SelectBank(model.ServerId, model.Name);
			}
		}

		/// <summary>
		/// Calls the parameterless CloseBankSelectionPopup, unlike CloseBankPopup_Executed, which
		/// passes one server's Id. Off the UI thread it waits on Dispatcher.Invoke. ViewModel must
		/// be non-null, which is why Dispose calls this method before clearing it.
		/// </summary>
		public void CloseAllPopups()
        {
			if (Dispatcher.CheckAccess())
			{
				ViewModel.CloseBankSelectionPopup();
			}
			else
			{
				Dispatcher.Invoke(() =>
				{
					this.CloseAllPopups();
				});
			}
		}
	}
}
