/*
 * Connects this controller to the media server through the session's clients, publishes upload and
 * wipe state as menu properties, and runs multi-file uploads to several servers. When the session
 * connects, it fetches a server client and an events client, and attaches the upload callbacks to
 * the events client; on disconnect it drops both. UploadMediaFiles queues one batch on
 * uploadWorkQueue. That batch walks the files through a MediaUploadHelper and streams each file in
 * chunks to every server in the map that is not skipped. Progress goes out through a second queue.
 * The cancel flag, the skip set and UploadHelper are shared by the batch and the public methods,
 * which can be called while it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Upload;
using Weltezo.Acw.Ai.Events;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Acw.Titan.Media;
using System.ServiceModel;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;

namespace Weltezo.Titan.Controllers.Media
{
	[MenuProvider("Media")]
	public class MediaController : Controller, ITitanController, IDistributedMenuProperties
	{
		public readonly string MyDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		public readonly string MyPicturesPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
		public readonly string MyVideosPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

		/// <summary>
		/// Held so the setter can detach the Connected and Disconnected handlers from the old
		/// session before attaching them to a new one.
		/// </summary>
		ITitanSession session;

		/// <summary>
		/// Both clients stay null until the session raises Connected and return to null on
		/// Disconnected, so every call that goes through MediaServer needs a connected session.
		/// </summary>
		TitanClientAdaptor<IMediaServer, INullInterface> mediaServerClient = null;
		TitanClientAdaptor<IMediaEvents, INotifyMediaEventsEvents> mediaEventsClient = null;

		/// <summary>
		/// Starts as an empty list rather than null, so readers of MultiViewSections get a list
		/// before anything is assigned.
		/// </summary>
		[MenuProperty("MultiViewSections")]
		readonly DistributedProperty<AcwVideoSourceList> multiViewSections = new DistributedProperty<AcwVideoSourceList>(new AcwVideoSourceList());

		#region Upload Variables

		[MenuProperty("UploadInProgress")]
		readonly MenuProperty<bool> uploadInProgressProperty = new MenuProperty<bool>(false);

		[MenuProperty("CurrentUploadFileName")]
		readonly MenuProperty<string> currentUploadFileNameProperty = new MenuProperty<string>(String.Empty);

		[MenuProperty("CurrentUploadServerName")]
		readonly MenuProperty<string> currentUploadServerNameProperty = new MenuProperty<string>(String.Empty);

		/// <summary>
		/// When true, the chunk loop sleeps 125 ms after each chunk; Reset sets it back to false.
		/// </summary>
		[MenuProperty("UploadPriority")]
		readonly DistributedProperty<bool> uploadPriorityProperty = new DistributedProperty<bool>(false);

		/// <summary>
		/// Passed to FinishMediaUpload for every server; defaults to true.
		/// </summary>
		[MenuProperty("AutoTranscodeUploads")]
		readonly DistributedProperty<bool> autoTranscodeUploadsProperty = new DistributedProperty<bool>(true);

		/// <summary>
		/// The same set instance is handed to MediaUploadHelper, cleared at the start of every
		/// batch, toggled by ToggleSkipServer and checked before each server of each file, so a
		/// toggle takes effect from the next server.
		/// </summary>
		readonly HashSet<string> ServersToSkip = new HashSet<string>();
		/// <summary>
		/// Set by CancelCurrentUpload and polled after each chunk and before each file; the batch's
		/// finally block clears it again.
		/// </summary>
		bool StopCurrentUpload = false;
		/// <summary>
		/// Runs UploadMediaFilesToServers, so UploadMediaFiles returns once the batch is queued.
		/// </summary>
		readonly InvokeQueue uploadWorkQueue = new InvokeQueue();
		/// <summary>
		/// Carries progress notifications, kept apart from the work queue so their 100 ms pause is
		/// taken there.
		/// </summary>
		readonly InvokeQueue uploadUpdatedQueue = new InvokeQueue();

		/// <summary>
		/// Non-null only while a batch runs; AddFilesToUpload and RaiseMediaUploadInfoChanged do
		/// nothing when it is null.
		/// </summary>
		MediaUploadHelper UploadHelper;
		#endregion

		#region Wipe Variables

		[MenuProperty("WipeInProgress")]
		readonly MenuProperty<bool> wipeInProgressProperty = new MenuProperty<bool>(false);

		#endregion

		public MediaController(
			DistributedPropertiesController distributedProperties,
			FixtureController fixtureController,
			HandleController handleController
			)
		{
			// Registration with Provider comes first so GetActionProvider has something to return
			// when the distributed properties controller registers this client.
			RegisterInterfaces();

			distributedProperties.RegisterDistributedPropertiesClient(this);
		}

		public override void RegisterInterfaces()
		{
			Provider.RegisterProperty("Media.Controller"	, this);    // Register this controller
			Provider.RegisterProvider(this);							// Register the class with all its methods etc.
		}

		#region ITitanController Members

		public ITitanSession Session
		{
			get { return session; }

			// Unhooking before reassigning keeps the handlers from being attached twice when the
			// same or a new session is set; child controllers receive the value even when it is
			// null.
			set
			{
				if (session != null)
				{
					session.Connected -= OnSessionConnected;
					session.Disconnected -= OnSessionDisconnected;
				}

				session = value;

				if (session != null)
				{
					session.Connected += OnSessionConnected;
					session.Disconnected += OnSessionDisconnected;
				}

				// Set the session on any sub controllers
				foreach (Controller subController in childControllers)
				{
					// Only children that implement ITitanController are given the session; the
					// rest are skipped.
					if (subController is ITitanController)
					{
						(subController as ITitanController).Session = value;
					}
				}
			}
		}

        #endregion

        public IMediaServer MediaServer
        {
            get
            {
                return (mediaServerClient != null) ? mediaServerClient.Client : null;
            }
        }

        protected TitanClientAdaptor<IMediaEvents, INotifyMediaEventsEvents> MediaEventsClient
        {
            get { return mediaEventsClient; }
            // Assigning the current value does nothing; otherwise the three upload callbacks move
            // from the old client to the new one, so the setter alone keeps them attached to at
            // most one client.
            set
            {
                if (mediaEventsClient != value)
                {
                    if (mediaEventsClient != null)
                    {
                        mediaEventsClient.CallbackEvents.MediaUploadUpdate -= MediaUploadCallback_Update;
                        mediaEventsClient.CallbackEvents.MediaUploadComplete -= MediaUploadCallback_Complete;
                        mediaEventsClient.CallbackEvents.MediaUploadCancelled -= MediaUploadCallback_Cancelled;
                    }
                    mediaEventsClient = value;
                    if (mediaEventsClient != null)
                    {
                        mediaEventsClient.CallbackEvents.MediaUploadUpdate += MediaUploadCallback_Update;
                        mediaEventsClient.CallbackEvents.MediaUploadComplete += MediaUploadCallback_Complete;
                        mediaEventsClient.CallbackEvents.MediaUploadCancelled += MediaUploadCallback_Cancelled;
                    }
                }
            }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            mediaServerClient = Session.GetClient<IMediaServer>();
            // The first delegate sets an event frequency of 4 and subscribes this client id to
            // three server and bank events with filters that pass everything; the second
            // unsubscribes all events for the same client id.
            MediaEventsClient = Session.GetClient<IMediaEvents, INotifyMediaEventsEvents>(
                c =>
                {
                    c.EventFrequency = 4;
                    c.Subscribe(MediaEvents.MediaServerAdded, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
                    c.Subscribe(MediaEvents.MediaServerRemoved, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
                    c.Subscribe(MediaEvents.SingleServerMediaBankUpdate, new AcwAllowAllEventFilter(), Session.ClientId.ClientId, false);
                },
                c => { c.UnSubscribeAll(Session.ClientId.ClientId); });
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Nulling through the property, not the field, detaches the upload callbacks from the
            // old events client.
            mediaServerClient = null;
            MediaEventsClient = null;
        }

        #region Upload Methods

        private void MediaUploadCallback_Update(object sender, MediaUploadUpdateEventArgs e)
        {
            // The item is only tested for presence; the raised event reports the helper's own
            // data, not this item.
            var info = e.Uploads.Items.LastOrDefault();
            if (info != null)
            {
                RaiseMediaUploadInfoChanged();
            }
        }

        private void MediaUploadCallback_Complete(object sender, MediaUploadCompleteEventArgs e)
        {
            RaiseUploadComplete();
        }

        private void MediaUploadCallback_Cancelled(object sender, MediaUploadCancelledEventArgs e)
        {
            RaiseUploadCancelled();
        }

        /// <summary>
        /// Clears the displayed upload state and priority without touching StopCurrentUpload, so a
        /// running batch carries on.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ClearCurrentUpload();
            UploadPriority = false;
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();
        }

        public override string XmlNodeName
        {
            get { return "MediaController"; }
        }

        public AcwVideoSourceList MultiViewSections
        {
            get { return multiViewSections.Value; }
            set { multiViewSections.Value = value; }
        }

        public IEnumerable<MediaServerInformation> GetAvailableMediaServers(IEnumerable<string> serverDeviceIds)
        {
            // Passes straight through; with no connected session MediaServer is null and this
            // throws.
            return MediaServer.GetAvailableMediaServerInformation(serverDeviceIds);
        }

		public bool UploadInProgress
        {
            get { return uploadInProgressProperty.Value; }
            set { uploadInProgressProperty.Value = value; }
        }

        public string CurrentUploadFileName
        {
            get { return currentUploadFileNameProperty.Value; }
            set { currentUploadFileNameProperty.Value = value; }
        }

        public string CurrentUploadServerName
        {
            get { return currentUploadServerNameProperty.Value; }
            set { currentUploadServerNameProperty.Value = value; }
        }

        public bool UploadPriority
        {
            get { return uploadPriorityProperty.Value; }
            set { uploadPriorityProperty.Value = value; }
        }
        
        public bool AutoTranscodeUploads
        {
            get { return autoTranscodeUploadsProperty.Value; }
            set { autoTranscodeUploadsProperty.Value = value; }
        }

        /// <summary>
        /// Setting UploadInProgress before queueing drops a second call made while a batch is
        /// queued or running; it is neither queued nor merged, so extra files must go through
        /// AddFilesToUpload.
        /// </summary>
        public void UploadMediaFiles(IEnumerable<string> files, Dictionary<string, string[]> serverMap)
        {
            if (!UploadInProgress)
            {
                UploadInProgress = true;

                uploadWorkQueue.Invoke(
                    new Action<IEnumerable<string>, Dictionary<string, string[]>>((f, s) => UploadMediaFilesToServers(f, s)),
                    files,
                    serverMap);
            }  
        }

        void UploadMediaFilesToServers(IEnumerable<string> files, Dictionary<string, string[]> serverMap)
        {
            try
            {
                // Control lookup updates stay blocked for the whole batch; the finally block
                // unblocks them even when an upload throws.
                MediaServer.SetControlLookupUpdateBlock(true);
                ServersToSkip.Clear();

                UploadHelper = new MediaUploadHelper(files, serverMap, ServersToSkip);

                string currentFile = string.Empty;
                // The helper is asked for the next file before the stop flag is tested, so after a
                // cancel one more file may be taken from the helper without being uploaded.
                while (UploadHelper.GetNextFileToUpload(out currentFile) && !StopCurrentUpload)
                {
                    bool success = UploadMediaFileToServers(currentFile, serverMap);

                    // A file is Complete only when every non-skipped server accepted it; one
                    // failed server marks the whole file as Error.
                    UploadHelper.UpdateCurrentFileUploadStatus(success ? AcwUploadStatus.Complete : AcwUploadStatus.Error);

                    RaiseMediaUploadInfoChanged();
                }

                // Runs only when the loop ends without an exception, including after a cancel, and
                // covers every server in the map, skipped ones too.
                MediaServer.UpdateServerSwatches(serverMap.Keys);
            }
            finally
            {
                // Unblocking failures are swallowed so the state reset below still runs; a faulted
                // channel is ignored silently and other errors are logged.
                try
                {
                    MediaServer.SetControlLookupUpdateBlock(false);
                }
                catch (CommunicationObjectFaultedException)
                { }
                catch (Exception ex)
                {
                    ex.GetType().ToString();
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }

                // Exactly one of the two end events is raised per batch; both clear the displayed
                // upload state.
                if (StopCurrentUpload)
                {
                    RaiseUploadCancelled();
                }
                else
                {
                    RaiseUploadComplete();
                }

                UploadInProgress = false;
                StopCurrentUpload = false;

                // Nulled last, so progress raised after this point does nothing, and
                // AddFilesToUpload refuses new files once the batch is over.
                UploadHelper = null;
            }
        }

        /// <summary>
        /// Files given when no batch is running are dropped without error.
        /// </summary>
        public void AddFilesToUpload(IEnumerable<string> files)
        {
            if (UploadInProgress && UploadHelper != null)
            {
                UploadHelper.AddFilesToUpload(files);
                RaiseMediaUploadInfoChanged();
            }
        }

        bool UploadMediaFileToServers(string file, Dictionary<string, string[]> serverMap)
        {
            // Each file starts with every server's status reset, because one helper instance is
            // reused for the whole batch.
            UploadHelper.ResetAllServerUploadStatuses();

            bool allSucceeded = true;

            FileStream fileReader;
            try
            {
                // Only IOException and UnauthorizedAccessException are caught; either one makes
                // the file count as failed without contacting any server. Other exceptions end the
                // batch through its finally block.
                fileReader = UploadHelper.CurrentFileReader = File.OpenRead(file);
            }
            catch (IOException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                return false;
            }
            using (fileReader)
            {
                // Each map value is read as [0] server name and [1] bank name; an array shorter
                // than two entries throws here.
                foreach (var server in serverMap)
                {
                    var deviceId = server.Key;
                    var serverName = server.Value[0];
                    var bankName = server.Value[1];

                    if (!ServersToSkip.Contains(deviceId))
                    {
                        UploadHelper.UpdateCurrentServer(deviceId, serverName, AcwUploadStatus.InProgress);
                        // The byte count restarts for each server because the same file is
                        // streamed again in full to each one.
                        UploadHelper.UploadData.CurrentBytesUploaded = 0;

                        // When a server refuses the start, it is marked Error and cleaned up, and
                        // the loop moves to the next server rather than stopping.
                        var success = MediaServer.StartMediaUpload(deviceId, file, bankName, Session.ClientId);
                        if (!success)
                        {
                            UploadHelper.UpdateCurrentServer(deviceId, serverName, AcwUploadStatus.Error);
                            allSucceeded = false;
                            RaiseMediaUploadInfoChanged();

                            MediaServer.CleanUpFailedUpload(deviceId, file, bankName, Session.ClientId);
                            continue;
                        }

                        // Rewinds the shared reader so every server receives the file from its
                        // first byte.
                        UploadHelper.ResetCurrentFileReader();

                        int bytes;
                        // Ends when ReadCurrentFile returns 0; for an empty file the body never
                        // runs, success stays true and FinishMediaUpload is still called.
                        while ((bytes = UploadHelper.ReadCurrentFile()) > 0)
                        {
                            // The block is set again before every chunk, not only once at the
                            // batch start.
                            MediaServer.SetControlLookupUpdateBlock(true);
                            if (!(success = MediaServer.SendMediaUploadData(deviceId, UploadHelper.CurrentFileBuffer, bytes, Session.ClientId)))
                            {
                                UploadHelper.UpdateCurrentServer(deviceId, serverName, AcwUploadStatus.Error);
                                allSucceeded = false;
                                RaiseMediaUploadInfoChanged();

                                MediaServer.CleanUpFailedUpload(deviceId, file, bankName, Session.ClientId);
                                break;
                            }

                            UploadHelper.IncrementUploadedBytes(bytes);
                            RaiseMediaUploadInfoChanged();
                            
                            // Slows the transfer on purpose: a file sent in 80 chunks spends at
                            // least 80 × 125 ms = 10 s asleep per server.
                            if(UploadPriority)
                            {
                                Thread.Sleep(125);
                            }

                            // Cancel is checked after each chunk. It cleans up only the current
                            // server and returns at once, leaving later servers in the map
                            // untouched, and the batch loop then stops on the same flag.
                            if (StopCurrentUpload)
                            {
                                UploadHelper.UpdateCurrentServer(deviceId, serverName, AcwUploadStatus.Error);
                                RaiseMediaUploadInfoChanged();

                                MediaServer.CleanUpFailedUpload(deviceId, file, bankName, Session.ClientId);
                                return false;
                            }
                        }

                        // Success is false here only after a failed chunk (the break), so Finish
                        // is sent only when every chunk was sent.
                        if (success)
                        {
                            success = MediaServer.FinishMediaUpload(deviceId, AutoTranscodeUploads, Session.ClientId);
                            if (!success)
                            {
                                UploadHelper.UpdateCurrentServer(deviceId, serverName, AcwUploadStatus.Error);
                                allSucceeded = false;
                                RaiseMediaUploadInfoChanged();
                            }
                            else
                            {
                                // No progress event is raised for success; the next raise reports
                                // this status.
                                UploadHelper.UpdateCurrentServer(deviceId, serverName, AcwUploadStatus.Complete);
                            }
                        }
                    }
                }
            }
            return allSucceeded;
        }

        public void ToggleSkipServer(string server)
        {
            // Remove returns false when the id was absent, so one call adds an id and the next
            // call removes it.
            if (ServersToSkip.Remove(server) == false)
            {
                ServersToSkip.Add(server);
            }
        }

        /// <summary>
        /// Only sets the flag; the upload stops after the chunk that is being sent, not right away.
        /// </summary>
        public void CancelCurrentUpload()
        {
            if (UploadInProgress)
            {
                StopCurrentUpload = true;
            }
        }

        void ClearCurrentUpload()
        {
            UploadInProgress = false;
            CurrentUploadFileName = string.Empty;
            CurrentUploadServerName = string.Empty;
        }

        public event EventHandler<MediaUploadEventArgs> UploadMediaInfoChanged;
        void RaiseMediaUploadInfoChanged()
        {
            if (UploadHelper != null)
            {
                // The names are copied into the menu properties at once, while the event itself
                // waits on the update queue.
                CurrentUploadFileName = UploadHelper.UploadData.CurrentFilename;
                CurrentUploadServerName = UploadHelper.UploadData.CurrentServerName;

                //only update once every 10th of a second to reduce the sheer number of UI events
                uploadUpdatedQueue.UniqueInvoke(0,
                    new Action<MediaUploadData>(d =>
                    {
                        if (UploadMediaInfoChanged != null)
                        {
                            UploadMediaInfoChanged(this, new MediaUploadEventArgs(d));
                            Thread.Sleep(100);
                        }
                    }),
                    UploadHelper.UploadData);
            }
        }

        public event EventHandler UploadComplete;
        void RaiseUploadComplete()
        {
            // Handlers receive null for their EventArgs, so they must not read it.
            if (UploadComplete != null)
            {
                UploadComplete(this, null);
            }

            // Clearing after the handlers run lets them still read the file and server names; it
            // also sets UploadInProgress to false before the batch's own finally block does.
            ClearCurrentUpload();
        }

        public event EventHandler UploadCancelled;
        void RaiseUploadCancelled()
        {
            if (UploadCancelled != null)
            {
                UploadCancelled(this, null);
            }

            ClearCurrentUpload();
        }

        [MenuAction("AddBank")]
        public void AddBank(string serverId, string bankName)
        {
            // The MediaBankAdded event follows only when the server call returns; if the call
            // throws, no event is raised.
            MediaServer.AddMediaBank(serverId, bankName, Session.ClientId);
            RaiseMediaBankAdded();
        }

        public event EventHandler MediaBankAdded;
        void RaiseMediaBankAdded()
        {
            if (MediaBankAdded != null)
            {
                MediaBankAdded(this, null);
            }
        }

        public bool WipeInProgress
        {
            get { return wipeInProgressProperty.Value; }
            set { wipeInProgressProperty.Value = value; }
        }

        [MenuAction("WipeMediaServerShow")]
        public void WipeMediaServerShow(string serverDeviceId)
        {
            // WipeInProgress is true only for the duration of the blocking server call, and the
            // finally block resets it even when the wipe throws.
            try
            {
                WipeInProgress = true;
                MediaServer.WipeMediaServerShow(serverDeviceId);
            }
            finally
            {
                WipeInProgress = false;
            }
        }

        #endregion

        #region Media Server Methods

        [MenuAction("SetAutoNdiPreviews")]
        public void SetAutoNdiPreviews(string serverDeviceId, bool autoNdiPreviews)
        {
            MediaServer.SetAutoNdiPreviews(serverDeviceId, autoNdiPreviews);
        }

        #endregion

        #region IDistributedMenuProperties Members

        public ActionProvider GetActionProvider()
        {
            // Gives the distributed properties controller the same provider that
            // RegisterInterfaces filled, so menu properties and actions resolve through it.
            return Provider;
        }

        #endregion
    }

    public class MediaUploadEventArgs : EventArgs
    {
        /// <summary>
        /// A public field set once by the constructor; it refers to the helper's UploadData object
        /// that was queued at raise time.
        /// </summary>
        public MediaUploadData Information;

        public MediaUploadEventArgs(MediaUploadData info)
        {
            Information = info;
        }
    }

    public class MediaFolderInformation
    {
        /// <summary>
        /// Only Path is set by the constructor; Folders and Files stay null until a caller assigns
        /// them.
        /// </summary>
        public string Path;
        public IEnumerable<DirectoryInfo> Folders;
        public IEnumerable<FileInfo> Files;

        public MediaFolderInformation(string path)
        {
            Path = path;
        }
    }
}
