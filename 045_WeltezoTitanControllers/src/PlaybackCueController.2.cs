/*
 * Keeps a cache of playback cue state keyed by cue id, filled from the cue library client that a
 * connected session provides, and exposes those cues as handles. Setting Session subscribes to
 * connect and disconnect: connecting creates the cue library client and a playback events client
 * whose cue-changed and cue-property-changed callbacks queue full or property-only refreshes of
 * cached cues. A full refresh also hands the cue's old and new fixture lists to the child cue
 * fixture controller, and fixture contamination events trigger refreshes of every cue that uses
 * the fixture. Playback code calls UpdateCues and RemoveCueInfo to keep each playback's cue
 * collection in step with this cache. The handle-provider members map cue ids to handles, forward
 * legend, delete, copy and move requests to the cue library, and leave user numbers, notes, halos
 * and icons unset.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.DataSeeder;
using Weltezo.Acw.Titan.Transactions;
using System.ServiceModel;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Playbacks;
using Weltezo.Acw.Titan.Playbacks.Events;
using System.Linq;
using Acw.Utilities;
using Weltezo.General.Utilities;
using Weltezo.Controllers.DataSeeder;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Acw.Events;
using System.Diagnostics;
using Weltezo.Acw;
using System.Runtime.Serialization;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Provides provider logic around Titan playback cues.
    /// </summary>
    public class PlaybackCueController : InfoController<int>, ITitanController, IDisposable, Handles.IHandleFunctionProvider
    {
        #region Private Data

        /// <summary>
        /// Child controller that tracks fixture data per cue; it is created and added as a child
        /// only by the parameterless constructor.
        /// </summary>
        private PlaybackCueFixtureController cueFixtureController;
        /// <summary>
        /// Set once disposal has run, so a second Dispose call does not dispose the handle map
        /// again.
        /// </summary>
        private bool disposed;
        private FixtureController fixtureController;
        private PaletteController paletteController;
        private HandleController handleController;
        /// <summary>
        /// The current session; its Connected and Disconnected handlers are attached only while it
        /// is stored here.
        /// </summary>
        private ITitanSession session;
        /// <summary>
        /// Adaptor whose callback events feed cue change notifications; assign it only through
        /// PlaybackEventsClient so the handlers move with it.
        /// </summary>
        private TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> titanPlaybackEventsClient;

        /// <summary>
        /// Null until a session connects and again after it disconnects, which makes CueLibrary
        /// return null.
        /// </summary>
        private TitanClientAdaptor<ICueLibrary, INullInterface> titanCueLibraryClient;

        /// <summary>
        /// Maps cue ids to their handles; replaced only through HandleMap so that the previous map
        /// is disposed.
        /// </summary>
        private TitanToHandleMap<PlaybackCueHandle> handleMap;
        #endregion Private Data

        #region Constructor
        /// <summary>
        /// Passes true to the base constructor, creates the cue fixture controller and registers it
        /// as a child so the Session setter also passes the session on to it.
        /// </summary>
        public PlaybackCueController()
            : base(true)
        {
            cueFixtureController = new PlaybackCueFixtureController();
            AddChildController(cueFixtureController);
        }

        /// <summary>
        /// Passes the flag to the base constructor and creates no cue fixture controller.
        /// </summary>
        public PlaybackCueController(bool test)
            : base(test)
        {
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or 
        /// resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if also disposing managed resources.</param>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !disposed)
                {
                    // Assigning null through the HandleMap setter disposes the current map.
                    HandleMap = null;
                }
            }
            finally
            {
                // Runs in finally so the flag is set and base disposal still happens even if
                // disposing the map throws.
                disposed = true;
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The fixture controller to use
        /// </summary>
        public FixtureController Fixtures
        {
            get { return fixtureController; }
            set
            {
                // The equality guard stops the same controller from being subscribed twice.
                if (fixtureController != value)
                {
                    if (fixtureController != null)
                    {
                        // Fixtures still returns the old controller here, so the handler is
                        // detached from the controller being replaced.
                        Fixtures.FixtureContaminated -= Fixtures_FixturesContaminated;
                    }

                    fixtureController = value;
                    // The cue fixture controller always gets the same fixture controller as this
                    // one.
                    cueFixtureController.Fixtures = value;

                    if (fixtureController != null)
                    {
                        Fixtures.FixtureContaminated += Fixtures_FixturesContaminated;
                    }
                }
            }
        }

        /// <summary>
        /// When a fixture is marked as contaminated, we need to go through all cues and see if it is
        /// in any of them, and update their fixture info lists.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Fixtures_FixturesContaminated(object sender, FixtureContaminatedEventArgs e)
        {
            // Passes the fixture id to ProcessFixtureContamination through BeginInvoke instead of
            // doing the cue lookup inside the event handler.
            BeginInvoke(new IntHandler(ProcessFixtureContamination), e.FixtureId);
        }

        /// <summary>
        /// Asks the cue library which cues use the fixture, then runs a full update on each, which
        /// also re-sends that cue's fixture lists to the cue fixture controller.
        /// </summary>
        private void ProcessFixtureContamination(int fixtureId)
        {
            // Get all cues this fixture used in
            List<int> cueUsedIn = CueLibrary.GetCuesWhereFixtureUsed(fixtureId);

            foreach (int c in cueUsedIn)
            {
                UpdateInfoItem(c);
            }
        }

        /// <summary>
        /// The palette controller to use
        /// </summary>
        public PaletteController Palettes
        {
            get { return paletteController; }
            set
            {
                // Only a changed controller is forwarded to the cue fixture controller.
                if (paletteController != value)
                {
                    paletteController = value;
                    cueFixtureController.Palettes = value;
                }
            }
        }

        /// <summary>
        /// The handler controller to use
        /// </summary>
        public HandleController Handles
        {
            get { return handleController; }
            set
            {
                if (handleController != value)
                {
                    // Setting a new handle controller replaces the handle map, disposing the old
                    // one, and registers this controller for PlaybackCueHandle so cue handle
                    // requests come here.
                    handleController = value;
                    cueFixtureController.Handles = value;
                    HandleMap = new TitanToHandleMap<PlaybackCueHandle>(handleController);
                    handleController.RegisterHandleActionsController(typeof(PlaybackCueHandle), this);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers nothing for this controller.
        /// </summary>
        public override void RegisterInterfaces()
        {
        }

        [Obsolete("Avoid property refreshing, use InfoItems directly", false)]
        protected override void RefreshProperties()
        {
        }

        /// <summary>
        /// Clears any cached data.
        /// </summary>
        public override void Reset()
        {
            // The base clears the cached info; the handle map is cleared as well so no handle
            // survives for a cue that is no longer cached.
            base.Reset();

            // Reset methods on sub controllers
            HandleMap.Clear();
        }

        /// <summary>
        /// Gets the cue fixture controller.
        /// </summary>
        public virtual PlaybackCueFixtureController CueFixtureController
        {
            get { return cueFixtureController; }
        }
        #endregion Public Methods

        #region Overriden

        /// <summary>
        /// Creates the playback cue info.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            // Each cached item is a PlaybackCueStateInfo, which is why the update and lookup
            // methods cast to it.
            return new PlaybackCueStateInfo();
        }

        /// <summary>
        /// Updates the playback cue info.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            // Does nothing while disconnected or for cue id 0.
            if (CueLibrary != null && id != 0)
            {
                PlaybackCueStateInfo playbackCueInfo = (PlaybackCueStateInfo)info;
                try
                {
                    // The old fixture ids are taken before Cue is replaced, because afterwards
                    // only the new fixture list can be reached; the value is null when the item
                    // has no previous cue.
                    List<int> oldFixtureIds = playbackCueInfo.Cue == null
                                ? null : playbackCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList();

                    // The cue is requested with playback id 0 and its cue id.
                    playbackCueInfo.Cue = CueLibrary.GetPlaybackCue(0, id);
                    cueFixtureController.UpdateFixtures(
                        playbackCueInfo, 
                        oldFixtureIds
                    );

                    // Listeners are notified only after the fixture lists have been updated, so
                    // they see matching fixture data.
                    playbackCueInfo.OnSelfUpdated();

                    // Copy cue fixtures to master cue if applicable
                    if(playbackCueInfo.Cue.CueType == AcwPlaybackType.Master)
                    {
                        // This is a master cue, update cue fixtures cache if this master cue is playing
                        playbackCueInfo.RaiseCueUpdated();
                    }
                }
                catch (FaultException<TitanPlaybackNotFoundException>)
                {
                    try
                    {
                        // When the playback is missing, the cue's fixture info is dropped and, in
                        // the finally block, the cached item is marked deleted even if that
                        // removal throws.
                        cueFixtureController.RemoveCueFixtureInfo(playbackCueInfo);
                    }
                    catch (NullReferenceException)
                    {
                        // Needed due to bug in MonoTouch, where exceptions rethrown below from
                        // nested try/finally blocks cause InnerHandler to be set to null, and
                        // a NullReference exception is thrown when rethrow is called
                        // Catch NRE due to infinite loop effect where InnerException is null
                        // and rethrow tries to rethrow the outermost exception again.
                    }
                    finally
                    {
                        InfoItemDeleted(id);
                    }
                }
                catch (FaultException<TitanCueNotFoundException>)
                {
                    try
                    {
                        // A missing cue is handled like a missing playback: fixture info is
                        // removed and the item marked deleted.
                        cueFixtureController.RemoveCueFixtureInfo(playbackCueInfo);
                        InfoItemDeleted(id);
                    }
                    catch (NullReferenceException)
                    {
                        // Needed due to bug in MonoTouch, where exceptions rethrown below from
                        // nested try/finally blocks cause InnerHandler to be set to null, and
                        // a NullReference exception is thrown when rethrow is called
                        // Catch NRE due to infinite loop effect where InnerException is null
                        // and rethrow tries to rethrow the outermost exception again.
                    }
                    finally
                    {
                        InfoItemDeleted(id);
                    }
                }
                catch (CommunicationException e)
                {
                    // Connection failures are logged as warnings and the cached item keeps its
                    // previous cue.
                    ExceptionManager.LogException(e, TraceEventType.Warning);
                }
                catch (System.Runtime.Serialization.SerializationException e)
                { 
                    // Serialization failures are logged as errors; any other exception type
                    // reaches the caller.
                    ExceptionManager.LogException(e, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Gets the XML node name for this controller.
        /// </summary>
        public override string XmlNodeName
        {
            // The fixed node name used for this controller's XML.
            get { return "playbackCueController"; }
        }
        #endregion Overriden

        #region ITitanController Members

        /// <summary>
        /// Gets or sets the Titan session.
        /// </summary>
        public ITitanSession Session
        {
            get { return session; }
            set
            {
                // Unsubscribe from modified old session
                if (session != null)
                {
                    // Handlers are detached before the field changes, so the old session no longer
                    // calls into this controller.
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }

                session = value;

                // Subscribe to new session instance
                if (session != null)
                {
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }

                // Every child that implements ITitanController, including the cue fixture
                // controller, gets the same session, null included.
                foreach (Controller childController in childControllers)
                {
                    if (childController is ITitanController)
                    {
                        ((ITitanController)childController).Session = value;
                    }
                }
            }
        }


        // INotifyPlaybackEvents - we need to know when the cue has changed
        // so we can reload (as only first fixture number is delivered)
        #region PlaybackEventsClient

        protected TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> PlaybackEventsClient
        {
            get { return titanPlaybackEventsClient; }
            set
            {
                // The guard prevents a second subscription when the same adaptor is assigned
                // again.
                if (titanPlaybackEventsClient != value)
                {
                    if (titanPlaybackEventsClient != null)
                    {
                        // Both callback handlers are detached from the old adaptor, so cue events
                        // from it no longer reach this controller.
                        titanPlaybackEventsClient.CallbackEvents.PlaybackCueChanged -= OnPlaybackCueChanged;
                        titanPlaybackEventsClient.CallbackEvents.PlaybackCuePropertyChanged -= OnPlaybackCuePropertyChanged;
                    }

                    titanPlaybackEventsClient = value;

                    if (titanPlaybackEventsClient != null)
                    {
                        // Both handlers are attached to the new adaptor; assigning null leaves
                        // none attached.
                        titanPlaybackEventsClient.CallbackEvents.PlaybackCueChanged += OnPlaybackCueChanged;
                        titanPlaybackEventsClient.CallbackEvents.PlaybackCuePropertyChanged += OnPlaybackCuePropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets playback information from Titan
        /// </summary>
        public virtual IPlaybackEvents TitanPlaybackEvents
        {
            get
            {
                // Null while no events client exists, meaning before a session connects or after
                // it disconnects.
                if (PlaybackEventsClient != null)
                {
                    return PlaybackEventsClient.Client;
                }

                return null;
            }
        }
        #endregion PlaybackEventsClient

        #region CueLibraryClient
        /// <summary>
        /// Gets playback information from Titan
        /// </summary>
        protected virtual ICueLibrary CueLibrary
        {
            get
            {
                // Callers check this for null, as UpdateInfoItemMarshalled and
                // UpdateInfoItemProperties do, because it is null while disconnected.
                if (titanCueLibraryClient != null)
                {
                    return titanCueLibraryClient.Client;
                }

                return null;
            }
        }

        #endregion CueLibraryClient

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The cue library client must exist before events arrive, because the refreshes they
            // trigger use CueLibrary.
            titanCueLibraryClient = this.Session.GetClient<ICueLibrary>();

            // The first callback subscribes to the two cue events with an allow-all filter under
            // this session's client id; the second unsubscribes the same events with the same id.
            PlaybackEventsClient = this.Session.GetClient<IPlaybackEvents, INotifyPlaybackEventsEvents>(c =>
                {
                    c.Subscribe(PlaybackEvents.PlaybackCueChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId);
                    c.Subscribe(PlaybackEvents.PlaybackCuePropertyChanged, new AcwAllowAllEventFilter(), Session.ClientId.ClientId);
                },
                c =>
                {
                    c.UnSubscribe(PlaybackEvents.PlaybackCueChanged, Session.ClientId.ClientId);
                    c.UnSubscribe(PlaybackEvents.PlaybackCuePropertyChanged, Session.ClientId.ClientId);
                }
            );
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Clearing the events client detaches both callback handlers; clearing the library
            // client makes CueLibrary null, so later refreshes do nothing.
            PlaybackEventsClient = null;
            titanCueLibraryClient = null;
        }

        /// <summary>
        /// Queues a full update of every cue in the event data; a null payload or item collection
        /// is ignored.
        /// </summary>
        private void OnPlaybackCueChanged(object sender, PlaybackCueChangedEventArgs e)
        {
            AcwEventDataCollection<PlaybackCueEventData> data = e.PlaybackInfo;

            if (data != null && data.Items != null)
            {
                try
                {
                    // An exception stops the loop, so later cues in the same event are not queued,
                    // and is logged instead of leaving the callback.
                    foreach (PlaybackCueEventData info in data.Items.Values)
                        UpdateInfoItemAsync(info.CueId);
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Property changes take the lighter path that refreshes the cue data without touching
        /// fixture lists.
        /// </summary>
        private void OnPlaybackCuePropertyChanged(object sender, PlaybackCuePropertyChangedEventArgs e)
        {
            AcwEventDataCollection<PlaybackCueEventData> data = e.PlaybackInfo;

            if (data != null && data.Items != null)
            {
                try
                {
                    // Only cues already cached are refreshed, as UpdateInfoItemPropertiesAsync
                    // skips the rest.
                    foreach (PlaybackCueEventData info in data.Items.Values)
                        UpdateInfoItemPropertiesAsync(info.CueId);
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Looks up the cached item first; if the cue is not cached, no request is queued.
        /// </summary>
        protected virtual void UpdateInfoItemPropertiesAsync(int cueId)
        {
            Action updateAction = null;
            StateInfo Info;

            if (TryGetInfoItem(cueId, out Info))
            {
                if (updateAction == null)
                {
                    // The delegate captures both the id and the cached info object, so the update
                    // later works on that same object.
                    updateAction = delegate
                    {
                        UpdateInfoItemProperties(cueId, Info);
                    };
                }

                // The refresh runs through BeginInvoke, like the fixture contamination handler.
                BeginInvoke(updateAction);
            }
        }

        /// <summary>
        /// Updates the playback properties.
        /// </summary>
        protected void UpdateInfoItemProperties(
            int id,
            StateInfo info)
        {
            // Same guard as the full update: nothing happens while disconnected or for cue id 0.
            if (CueLibrary != null && id != 0)
            {
                PlaybackCueStateInfo cueInfo = (PlaybackCueStateInfo)info;
                try
                {
                    // Replaces only the cue data; fixture lists and the master-cue event are left
                    // alone, and not-found faults are not caught here, so they reach the caller.
                    cueInfo.Cue = CueLibrary.GetPlaybackCue(0, id);

                    cueInfo.OnSelfUpdated();
                }
                catch (CommunicationException e)
                {
                    ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
                }
                catch (System.Runtime.Serialization.SerializationException e)
                { 
                    ExceptionManager.LogException(e, TraceEventType.Error);
                }
            }
        }
        #endregion

        #region Calls from PlaybackController

        // Used by the Playback Controller
        private void RemoveCueInfo(PlaybackStateInfo playbackStateInfo, int cueId)
        {
            // The cue is removed from the playback's own collection before it is removed from this
            // controller's cache.
            playbackStateInfo.CuesInfo.Remove(cueId);

            RemoveCueInfo(cueId);
        }

        // Used by the Playback Cue Controller
        public void RemoveCueInfo(int cueId)
        {
            StateInfo info;

            // Only a cached item of the cue type is removed; an unknown id does nothing.
            if (TryGetInfoItem(cueId, out info))
            {
                PlaybackCueStateInfo cueInfo = info as PlaybackCueStateInfo;

                if (cueInfo != null)
                {
                    // The cue's fixture info is removed before the item is removed from the cache.
                    cueFixtureController.RemoveCueFixtureInfo(cueInfo);

                    RemoveInfoItem(cueId);
                }
            }
        }

        /// <summary>
        /// Updates the cues.
        /// </summary>
        /// <param name="playbackStateInfo">The playback controller.</param>
        /// <param name="oldCueIds">The old cues.</param>
        public void UpdateCues(PlaybackStateInfo playbackStateInfo, List<int> oldCueIds)
        {
            // The two callbacks passed to this SequenceEqual overload store the cache entry for a
            // cue id in CuesInfo, or remove the id from both CuesInfo and the cache; its result is
            // negated, so anythingUpdated is true when the lists differ.
            bool anythingUpdated = !oldCueIds.SequenceEqual(playbackStateInfo.PlaybackInfo.Cues,
                        // Action to do when cue still there
                        id =>
                        {
                            // The hard cast assumes GetInfoItem returns a PlaybackCueStateInfo,
                            // which CreateInfoItem supplies.
                            playbackStateInfo.CuesInfo[id] = (PlaybackCueStateInfo)GetInfoItem(id);
                        },
                        // Action to do when cue has been removed
                        id =>
                        {
                            RemoveCueInfo(playbackStateInfo, id);
                        });

            if (anythingUpdated)
            {
                // The collection event is raised only when the comparison reports a difference.
                playbackStateInfo.OnCueCollectionUpdated();
            }
        }
        #endregion

        #region Handles Stuff

        private TitanToHandleMap<PlaybackCueHandle> HandleMap
        {
            get { return handleMap; }
            set
            {
                // The previous map is disposed before it is replaced, including when the new value
                // is null.
                if (handleMap != null)
                {
                    handleMap.Dispose();
                }

                handleMap = value;
            }
        }

        #endregion

        #region IHandleFunctionProvider Members

        public PlaybackCueHandle GetHandle(int playbackId, int cueId)
        {
            PlaybackCueHandle handle;

            // The map is keyed by cue id alone, so a stored handle is reused only if its playback
            // id also matches. For example, if cue 12 is mapped under playback 4 and playback 5
            // asks for cue 12, the old handle is released and a new handle for (5, 12) is created.
            if (!HandleMap.TryGetValue(cueId, out handle) || handle.PlaybackId != playbackId)
            {
                if (handle != null && handle.PlaybackId != playbackId)
                {
                    // When the lookup fails, handle is null, so a release happens only when a
                    // handle exists for another playback.
                    Handles.ReleaseHandle(null, handle);
                }

                handle = new PlaybackCueHandle(playbackId, cueId);

                // A newly created handle is claimed as unassigned through the handle controller.
                Handles.ClaimUnassignedHandle(handle);
            }
            
            return handle;
        }

        public StateInfo GetInfo(Handle handle)
        {
            // The cast throws InvalidCastException for handles that are not playback cue handles.
            return GetInfoItem(((PlaybackCueHandle)handle).CueId);
        }

        public PlaybackCueStateInfo GetCueInfo(int cueId)
        {
            StateInfo i = null;

            // A cached item is returned as it is; otherwise EnsureItemExists is called with no
            // options to get one.
            if (!TryGetInfoItem(cueId, out i))
            {
                bool added, marshall;
                EnsureItemExists(cueId, GetInfoOptions.None, out added, out marshall, out i);
            }

            // Returns null instead of throwing when the item is not a cue state.
            return i as PlaybackCueStateInfo;
        }

        public PlaybackCueStateInfo GetCueInfo(int cueId, GetInfoOptions options)
        {
            // Unlike the single-argument overload, this casts directly and throws if the item is
            // of another type.
            return (PlaybackCueStateInfo)GetInfoItem(cueId, options);
        }

        /// <summary>
        /// Info client registration does nothing for cue handles.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {

        }

        public string GetDescription(Handle handle, bool shortDescription)
        {
            PlaybackCueStateInfo info = GetInfo(handle) as PlaybackCueStateInfo;

            if (info != null && info.Cue != null)
            {
                // A non-empty cue name is used as the description; otherwise the cue number is
                // formatted.
                return BuildCueDescription(info.Cue.Name, info.Cue.CueNumber, shortDescription);
            }
            
            // Fallback text used when the handle has no cached cue yet.
            return shortDescription ? "Cue" : "Playback Cue";
        }

        /// <summary>
        /// Returns the legend when it is not null or empty. For example, an empty legend with cue
        /// number 2.5 gives "Cue 2.5" in short form or "Playback Cue 2.5" in long form;
        /// string.Format uses the current culture, so the decimal separator can differ.
        /// </summary>
        public static string BuildCueDescription(string legend, float cueNumber, bool shortDescription)
        {
            if (!string.IsNullOrEmpty(legend))
            {
                return legend;
            }
            
            return shortDescription ? string.Format("Cue {0}", cueNumber) : string.Format("Playback Cue {0}", cueNumber);
        }

        // Delete cannot throw exceptions
        public void Delete(AcwTransactionToken token, Handle handle)
        {
            PlaybackCueHandle chandle = handle as PlaybackCueHandle;

            // Handles of other types are ignored; the delete goes to the cue library with this
            // session's client id.
            if (chandle != null)
            {
                CueLibrary.DeletePlaybackCue(token, chandle.PlaybackId, chandle.CueId, Session.ClientId);
            }
        }

        public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
        {
            // Handle-level copy, move and link are not supported here; cue copies and moves go
            // through CopyPlaybackCues and MovePlaybackCues.
            throw new NotSupportedException();
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            throw new NotSupportedException();
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new NotSupportedException();
        }

        // IsAllowedGroup cannot throw exceptions
        public bool IsAllowedGroup(Handle handle, string group)
        {
            // Cue handles are refused for every group.
            return false;
        }

        /// <summary>
        /// Notes are not stored for cues: the setter does nothing and GetNotes returns an empty
        /// string.
        /// </summary>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            PlaybackCueHandle chandle = handle as PlaybackCueHandle;

            if (chandle != null)
            {
                // Writes the Legend property through the cue library; the cached info is not
                // changed here, so GetLegend shows the new text only after the cached Cue is
                // refreshed.
                CueLibrary.SetPlaybackCuePropertyValue(token, chandle.PlaybackId, chandle.CueId, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Legend, newLegend));
            }
        }

        public string GetLegend(Handle handle)
        {
            PlaybackCueStateInfo info = GetInfo(handle) as PlaybackCueStateInfo;

            if (info != null && info.Cue != null)
            {
                // The legend read back is the cached cue's Name.
                return info.Cue.Name;
            }
            
            return string.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
        }

        public int GetIconId(Handle handle)
        {
            PlaybackCueStateInfo info = GetInfo(handle) as PlaybackCueStateInfo;

            if (info != null && info.Cue != null)
            {
                // 0 is returned when the cue is not cached or has no cue data.
                return info.Cue.IconId;
            }
            
            return 0;
        }

        /// <summary>
        /// Halo colours are not kept for cues; GetHaloColour always returns AcwColour.Empty.
        /// </summary>
        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
        }

        // GetHaloColour cannot throw exceptions
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        // GetUserNumber cannot throw exceptions
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            // Cues have no user numbers: this returns -1, the free checks return false,
            // CanSetUserNumber is false, the setters do nothing and the mapping methods return
            // null.
            return (AcwUserNumber)(-1);
        }

        // IsUserNumberFree cannot throw exceptions
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return AcwUserNumber.Empty;
        }

        public bool CanSetUserNumber
        {
            get { return false; }
        }

        // SetHandleUserNumber cannot throw exceptions
        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            return null;
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // Listing all handles and user-number lookup are not supported for cue handles.
            throw new NotSupportedException();
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            throw new NotSupportedException();
        }

        public Handle GetHandleFromId(int id)
        {
            // The id is a cue id; null is returned when the map holds no handle for it.
            PlaybackCueHandle h = null;
            HandleMap.TryGetValue(id, out h);
            return h;
        }

        public void CopyPlaybackCues(AcwTransactionToken token, IEnumerable<PlaybackCueHandle> sourceHandles, PlaybackCueHandle destinationHandle, bool insertAfter, float cueNumberHint, bool copyLegends, bool copyTrackedValues)
        {
            // Both a null sequence and a first element of null count as no source cues.
            if (sourceHandles == null || sourceHandles.FirstOrDefault() == null)
            {
                throw new ArgumentException("At least one source cue must be specified.", "sourceHandles");
            }

            if (destinationHandle == null)
            {
                throw new ArgumentNullException("destinationHandle", "Destination cue handle cannot be null");
            }

            // The playback id is taken from the first source handle only, and every cue id is sent
            // with it. For example, sources (4, 10) and (4, 11) with destination (6, 3) copy cues
            // 10 and 11 of playback 4 before or after cue 3 of playback 6, depending on
            // insertAfter.
            int playbackId = sourceHandles.First().PlaybackId;

            var cueIds = sourceHandles.Select(
                handle => handle.CueId
                ).ToList();

            try
            {
                CueLibrary.CopyPlaybackCues(
                    token,
                    playbackId,
                    cueIds,
                    destinationHandle.PlaybackId,
                    destinationHandle.CueId,
                    insertAfter,
                    cueNumberHint,
                    copyLegends,
                    copyTrackedValues,
                    Session.ClientId
                );
            }
            catch (FaultException<TitanException> te)
            {
                // A fault carrying a user message is logged as information and rethrown as a menu
                // error report so the user sees the message; faults without one are logged as
                // warnings and not rethrown.
                if (!String.IsNullOrEmpty(te.Detail.UserMessage))
                {
                    ExceptionManager.LogException(te, TraceEventType.Information);
                    throw new ObvolinMenuErrorReportException(te.Detail.UserMessage);
                }
                else
                {
                    ExceptionManager.LogException(te, TraceEventType.Warning);
                }
            }
            catch (CommunicationException e)
            {
                // Connection failures are logged as warnings and not rethrown, so the caller gets
                // no error.
                ExceptionManager.LogException(e, TraceEventType.Warning);
            }
        }

        public void MovePlaybackCues(AcwTransactionToken token, IEnumerable<PlaybackCueHandle> sourceHandles, PlaybackCueHandle destinationHandle, bool insertAfter, float cueNumberHint)
        {
            // Same validation and fault handling as CopyPlaybackCues, without the legend and
            // tracked-value options.
            if (sourceHandles.FirstOrDefault() == null)
            {
                throw new ArgumentException("At least one source cue must be specified.", "sourceHandles");
            }

            if (destinationHandle == null)
            {
                throw new ArgumentNullException("destinationHandle", "Destination cue handle cannot be null");
            }

            // As with copying, every cue id is sent with the first handle's playback id.
            int playbackId = sourceHandles.First().PlaybackId;

            var cueIds = sourceHandles.Select(
                handle => handle.CueId
                ).ToList();

            try
            {
                CueLibrary.MovePlaybackCues(
                    token,
                    playbackId,
                    cueIds,
                    destinationHandle.PlaybackId,
                    destinationHandle.CueId,
                    insertAfter,
                    cueNumberHint,
                    Session.ClientId
                );
            }
            catch (FaultException<TitanException> te)
            {
                if (!String.IsNullOrEmpty(te.Detail.UserMessage))
                {
                    ExceptionManager.LogException(te, TraceEventType.Information);
                    throw new ObvolinMenuErrorReportException(te.Detail.UserMessage);
                }
                else
                {
                    ExceptionManager.LogException(te, TraceEventType.Warning);
                }
            }
            catch (CommunicationException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Warning);
            }
        }

        public PlaybackCueStateInfo GetCueInfo(PlaybackCueHandle cueHandle)
        {
            // A null handle gives null; otherwise the result is GetInfoItem's item, or null if it
            // is not a cue state.
            if (cueHandle != null)
            {
                return GetInfoItem(cueHandle.CueId) as PlaybackCueStateInfo;
            }
            
            return null;
        }

        /// <summary>
        /// Handles are not synchronised with Titan for this controller.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
        }

        // Copy fixture info from PlaybackCueStateInfo to CueFixtureInfo
        // this is called from PlaybackController when a cue has been changed
        internal void CacheCueFixtureInfo(PlaybackCueHandle cue)
        {
            // Looks the cue up by its handle's cue id and passes the result, which may be null, to
            // the cue fixture controller to cache its fixture info.
            PlaybackCueStateInfo info = GetCueInfo(cue);
            CueFixtureController.CacheFixtureInfo(info);
        }

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            // Cue handles cannot be changed into other handle types.
            throw new NotSupportedException();
        }
        #endregion
    }
}
