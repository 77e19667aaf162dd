/*
 * Keeps a cache of per-cue, per-fixture, per-control state infos, keyed by
 * PlaybackCueFixtureControlKey, and fills it from the cue library client that the session supplies
 * when it connects. Items are refreshed one at a time through UpdateInfoItemMarshalled, or in bulk
 * for one cue through ProcessUpdateCueControls. The bulk path marks each fixture's controls for
 * removal, refetches them, and drops any control the library no longer reports. Each refresh also
 * resolves function info through the fixture controller and value, delay and fade palette infos
 * through the palette controller, so the Fixtures property and a connected Session must be in
 * place first. It registers with the handle controller as the provider for CueControlHandle, but
 * apart from GetInfo and GetHandle its handle operations do nothing or return empty or default
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    public class PlaybackCueControlController : InfoController<PlaybackCueFixtureControlKey>, ITitanController, IHandleFunctionProvider
    {
        /// <summary>
        /// Set through Fixtures and read by SetControlFunctions without a null check, so it must be
        /// assigned before any info item is refreshed.
        /// </summary>
        private FixtureController fixtureController;
        /// <summary>
        /// May stay null: UpdateInfoPalettes checks for null and then leaves all palette fields
        /// unchanged.
        /// </summary>
        private PaletteController paletteController;
        private HandleController handleController;

        public PlaybackCueControlController()
            : base(true)
        {
        }


        public FixtureController Fixtures
        {
            get
            {
                return fixtureController;
            }
            set
            {
                if (fixtureController != value)
                {
                    fixtureController = value;
                }
            }
        }

        public PaletteController Palettes
        {
            get
            {
                return paletteController;
            }
            set
            {
                if (paletteController != value)
                {
                    paletteController = value;
                }
            }
        }


        /// <summary>
        /// Assigning a different, non-null controller registers this instance as the handle-actions
        /// provider for CueControlHandle on it. GetHandle calls handleController directly, so this
        /// must be set before any handle is created.
        /// </summary>
        public HandleController Handles
        {
            get
            {
                return handleController;
            }
            set
            {
                if (handleController != value)
                {
                    handleController = value;

                    if (handleController != null)
                    {
                        handleController.RegisterHandleActionsController(typeof(CueControlHandle), this);
                    }
                }
            }
        }


        public override void RegisterInterfaces()
        {
        }

        protected override void RefreshProperties()
        {
        }

        /// <summary>
        /// Each new info subscribes to its own PaletteUpdated event, so a palette change re-queues
        /// a refresh of that item. The bulk path also creates items here, so they get the same
        /// subscription.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            PlaybackCueControlStateInfo info = new PlaybackCueControlStateInfo();
            info.PaletteUpdated += new EventHandler<PlaybackCueStateInfo.CueUpdatedEventArgs>(newInfo_PaletteChanged);
            return info;
        }

        /// <summary>
        /// Rebuilds the key from the info's own control data and refreshes asynchronously only when
        /// the event's CurrentControls contain that key. An info that has no control data yet is
        /// ignored.
        /// </summary>
        private void newInfo_PaletteChanged(object sender, PlaybackCueStateInfo.CueUpdatedEventArgs args)
        {
            PlaybackCueControlStateInfo info = sender as PlaybackCueControlStateInfo;
            if (info != null && info.PlaybackCueControlInfo != null)
            {
                PlaybackCueFixtureControlKey key = new PlaybackCueFixtureControlKey(info.PlaybackCueControlInfo);
                if (args.CurrentControls.Contains(key))
                {
                    UpdateInfoItemAsync(key);
                }
            }
        }

        /// <summary>
        /// Looks up the fixture controller's function info by fixture id and control id and stores
        /// it on the info. The control data must already be assigned before this is called.
        /// </summary>
        private void SetControlFunctions(ref PlaybackCueControlStateInfo controlInfo)
        {
            controlInfo.Functions = Fixtures.GetFixtureControlFunctionInfo(controlInfo.PlaybackCueControlInfo.FixtureId, controlInfo.PlaybackCueControlInfo.Id);
        }

        /// <summary>
        /// Refetches one control from the cue library. Function info is fetched only once, the
        /// first time Functions is null. The previous control data is kept for the palette
        /// comparison, and OnSelfUpdated is raised only after palettes are resolved.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(PlaybackCueFixtureControlKey key, StateInfo info)
        {
            PlaybackCueControlStateInfo controlInfo = (PlaybackCueControlStateInfo)info;
            try
            {
                PlaybackCueControlInformation previousControlInfo = controlInfo.PlaybackCueControlInfo;
                controlInfo.PlaybackCueControlInfo = TitanCueLibrary.GetCueControlInformation(key.CueId, key.FixtureId, key.ControlId);
                if (controlInfo.Functions == null)
                {
                    SetControlFunctions(ref controlInfo);
                }
                // On the first load the previous data is null, so the fresh data is compared with
                // itself, and only palettes that are not yet cached get fetched.
                UpdateInfoPalettes(controlInfo, previousControlInfo ?? controlInfo.PlaybackCueControlInfo);
                controlInfo.OnSelfUpdated();
            }
            catch (FaultException<TitanNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                InfoItemDeleted(key);
            }
            catch (CommunicationException communicationFault)
            {
                ExceptionManager.LogException(communicationFault, System.Diagnostics.TraceEventType.Warning);
            }
        }

        /// <summary>
        /// The first argument already holds the fresh control data. Callers pass the previous data,
        /// or the fresh data if there is none, as the second argument. For each of value, delay and
        /// fade: a palette id of 0 or less, or a missing level or time, clears the cached palette;
        /// otherwise the palette is refetched when none is cached or when the two ids differ.
        /// Example: previous delay palette 4 and fresh 7 means 7 != 4, so DelayPalette becomes
        /// GetInfo(7).
        /// </summary>
        private void UpdateInfoPalettes(PlaybackCueControlStateInfo cueControlInfo, PlaybackCueControlInformation newControlInfo)
        {
            if (Palettes != null)
            {
                if (cueControlInfo.PlaybackCueControlInfo != null)
                {
                    int currentValuePaletteId;

                    // Because && short-circuits, the assignment inside the condition runs only
                    // when a live level exists.
                    if (cueControlInfo.PlaybackCueControlInfo.HasLiveLevel() && ((currentValuePaletteId = cueControlInfo.PlaybackCueControlInfo.LiveLevel.PaletteIds.PlaybackId) > 0))
                    {
                        // When the other data has no live level, the id falls back to the current
                        // one, so only a missing cached palette triggers a fetch.
                        int newValuePaletteId = newControlInfo.HasLiveLevel() ? newControlInfo.LiveLevel.PaletteIds.PlaybackId : currentValuePaletteId;

                        if (cueControlInfo.ValuePalette == null || currentValuePaletteId != newValuePaletteId)
                        {
                            cueControlInfo.ValuePalette = Palettes.GetInfo(currentValuePaletteId, GetInfoOptions.ForceAsyncUpdate);
                        }
                    }
                    else
                    {
                        cueControlInfo.ValuePalette = null;
                    }
                    if (cueControlInfo.PlaybackCueControlInfo.HasDelay() && cueControlInfo.PlaybackCueControlInfo.Times.Delay.PaletteIds.PlaybackId > 0)
                    {
                        int currentDelayPaletteId = cueControlInfo.PlaybackCueControlInfo.Times.Delay.PaletteIds.PlaybackId;
                        int newDelayPaletteId = newControlInfo.HasDelay() ? newControlInfo.Times.Delay.PaletteIds.PlaybackId : currentDelayPaletteId;

                        if (cueControlInfo.DelayPalette == null || currentDelayPaletteId != newDelayPaletteId)
                        {
                            cueControlInfo.DelayPalette = Palettes.GetInfo(currentDelayPaletteId, GetInfoOptions.ForceAsyncUpdate);
                        }
                    }
                    else
                    {
                        cueControlInfo.DelayPalette = null;
                    }
                    if (cueControlInfo.PlaybackCueControlInfo.HasFade() && cueControlInfo.PlaybackCueControlInfo.Times.Fade.PaletteIds.PlaybackId> 0)
                    {
                        int currentFadePaletteId = cueControlInfo.PlaybackCueControlInfo.Times.Fade.PaletteIds.PlaybackId;
                        int newFadePaletteId = newControlInfo.HasFade() ? newControlInfo.Times.Fade.PaletteIds.PlaybackId : currentFadePaletteId;

                        if (cueControlInfo.FadePalette == null || currentFadePaletteId != newFadePaletteId)
                        {
                            cueControlInfo.FadePalette = Palettes.GetInfo(currentFadePaletteId, GetInfoOptions.ForceAsyncUpdate);
                        }
                    }
                    else
                    {
                        cueControlInfo.FadePalette = null;
                    }
                }
                else
                {
                    // No control data at all means nothing can reference a palette, so all three
                    // are cleared together.
                    cueControlInfo.ValuePalette = null;
                    cueControlInfo.FadePalette = null;
                    cueControlInfo.DelayPalette = null;
                }
            }
        }


        #region ITitanController Members

        public override string XmlNodeName
        {
            get { return "playbackCueFixtureController"; }
        }

        private ITitanSession session;
        /// <summary>
        /// The setter unsubscribes from the old session before it subscribes to the new one, so
        /// assigning the same session twice does not double the handlers. The session is then
        /// pushed to every child controller that implements ITitanController.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return session;
            }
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
                
                foreach (Controller controller in childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        private TitanClientAdaptor<ICueLibrary, INullInterface> cueLibraryClient;
        /// <summary>
        /// The cue library instance for getting cue and level information
        /// </summary>
        public virtual ICueLibrary TitanCueLibrary
        {
            // Returns null until Connected has fired and again after Disconnected. The update
            // methods call into it directly, so they need a connected session.
            get
            {
                return cueLibraryClient != null ? cueLibraryClient.Client : null;
            }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // Takes a fresh client on every Connected event, replacing any earlier one.
            cueLibraryClient = Session.GetClient<ICueLibrary>();
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            cueLibraryClient = null;
        }

        #endregion

        #region Playback cue fixture control info functions

        public PlaybackCueControlStateInfo GetCueControlInfo(int cueId, int fixtureId, int controlId)
        {
            // Builds the key from the three ids and casts the result to
            // PlaybackCueControlStateInfo, the type CreateInfoItem produces.
            return (PlaybackCueControlStateInfo)GetInfoItem(new PlaybackCueFixtureControlKey(cueId, fixtureId, controlId));
        }

        /// <summary>
        /// Update the controls managed by a given fixture state info for a controller of the same cue.
        /// 
        /// This is handles the case there the caller "knows" that it should only be updating info that is relvant to the same cue
        /// (e.g. the record panel update screen)
        /// </summary>
        /// <param name="fixtureStateInfo">The fixture state info</param>
        public void UpdateCueControls(PlaybackCueFixtureStateInfo fixtureStateInfo)
        {
            // Wraps the single fixture in a one-entry dictionary keyed by FixtureId so that it
            // goes through the same bulk path. The count check below therefore always passes.
            Dictionary<int, PlaybackCueFixtureStateInfo> fixturesToUpdate = Enumerable.Repeat(fixtureStateInfo, 1).ToDictionary(f => f.FixtureId);

            if (fixturesToUpdate.Count > 0)
            {
                int cueId = fixturesToUpdate.Values.First().CueId;

                ProcessUpdateCueControls(cueId, fixturesToUpdate);
            }
        }


        public void UpdateCueControlsAsync(Dictionary<int, PlaybackCueFixtureStateInfo> fixturesToUpdate)
        {
            if (fixturesToUpdate.Count > 0)
            {
                // The cue id comes from the first fixture, so every fixture in the dictionary must
                // belong to the same cue.
                int cueId = fixturesToUpdate.Values.First().CueId;

                // The work is queued through UniqueInvoke with the cue id as its key instead of
                // running on the caller's thread.
                UniqueInvoke(cueId, new Action(delegate()
                {
                    ProcessUpdateCueControls(cueId, fixturesToUpdate);
                }));
            }
        }

        public void UpdateCueControls(Dictionary<int, PlaybackCueFixtureStateInfo> fixturesToUpdate)
        {
            if (fixturesToUpdate.Count > 0)
            {
                int cueId = fixturesToUpdate.Values.First().CueId;

                ProcessUpdateCueControls(cueId, fixturesToUpdate);
            }
        }

        /// <summary>
        /// Update the controls of the specified fixtures
        /// </summary>
        /// <param name="cueId">The cue id</param>
        /// <param name="fixturesToUpdate">The fixtures to update</param>
        protected void ProcessUpdateCueControls(int cueId, Dictionary<int, PlaybackCueFixtureStateInfo> fixturesToUpdate)
        {
            PlaybackCueControlStateInfo cueControlInfo = null;

            // Runs in three phases: mark pending removal, fetch and merge, then purge. Example: if
            // fixture 5's PendingRemove holds {1,2,3} and the library returns controls 1 and 3,
            // the merge leaves {2}, and the purge then removes control 2 from ControlMap and from
            // the cache.
            if (fixturesToUpdate.Count > 0)
            {
                foreach (PlaybackCueFixtureStateInfo fixtureInfo in fixturesToUpdate.Values)
                {
                    // Each phase locks the fixture info object itself, so other code that locks
                    // the same object never sees a half-merged ControlMap.
                    lock (fixtureInfo)
                    {
                        fixtureInfo.SetPendingRemove();
                    }
                }

                // A single library call covers every requested fixture, with the full record mask.
                List<PlaybackCueControlInformation> cueControlInfos = TitanCueLibrary.GetCueControlInformationForFixtures(cueId, fixturesToUpdate.Keys.ToList(), AcwRecordMask.All);

                foreach (PlaybackCueControlInformation controlInfo in cueControlInfos)
                {
                    // The key uses the cue that the returned data reports, while the purge keys
                    // below use fixtureInfo.CueId.
                    PlaybackCueFixtureControlKey key = new PlaybackCueFixtureControlKey(controlInfo.ActiveCue, controlInfo.FixtureId, controlInfo.Id);
                    // Returned controls must belong to a requested fixture; otherwise the
                    // dictionary indexer throws KeyNotFoundException.
                    PlaybackCueFixtureStateInfo fixtureInfo = fixturesToUpdate[controlInfo.FixtureId] as PlaybackCueFixtureStateInfo;

                    lock (fixtureInfo)
                    {
                        StateInfo info;
                        PlaybackCueControlInformation previousControlInfo = null;

                        // For an existing item, Functions is filled if missing, the data is
                        // replaced and OnSelfUpdated is raised. A new item is created, given its
                        // functions and added to the cache without that event.
                        if (TryGetInfoItem(key, out info))
                        {
                            cueControlInfo = info as PlaybackCueControlStateInfo;

                            if (cueControlInfo.Functions == null)
                            {
                                SetControlFunctions(ref cueControlInfo);
                            }

                            previousControlInfo = cueControlInfo.PlaybackCueControlInfo;
                            cueControlInfo.PlaybackCueControlInfo = controlInfo;
                            cueControlInfo.OnSelfUpdated();
                        }
                        else
                        {
                            cueControlInfo = CreateInfoItem() as PlaybackCueControlStateInfo;

                            cueControlInfo.PlaybackCueControlInfo = controlInfo;
                            SetControlFunctions(ref cueControlInfo);
                            AddInfoItem(key, cueControlInfo);
                        }

                        // Same comparison as the single-item path: previous data if there was any,
                        // otherwise the fresh data.
                        UpdateInfoPalettes(cueControlInfo, previousControlInfo ?? controlInfo);

                        fixtureInfo.ControlMap[key.ControlId] = cueControlInfo;
                        // Removing the id from PendingRemove is what keeps this control out of the
                        // purge phase.
                        fixtureInfo.PendingRemove.Remove(key.ControlId);
                    }
                }

                foreach (PlaybackCueFixtureStateInfo fixtureInfo in fixturesToUpdate.Values)
                {
                    lock (fixtureInfo)
                    {
                        // The loop only reads PendingRemove and changes other collections;
                        // PendingRemove is cleared once the loop ends, so it is never modified
                        // while being enumerated.
                        foreach (int controlId in fixtureInfo.PendingRemove)
                        {
                            fixtureInfo.ControlMap.Remove(controlId);
                            PlaybackCueFixtureControlKey key = new PlaybackCueFixtureControlKey(fixtureInfo.CueId, fixtureInfo.FixtureId, controlId);
                            RemoveInfoItem(key);
                        }
                        fixtureInfo.PendingRemove.Clear();

                        // Fixture tracking and OnSelfUpdated run once per fixture, after all of
                        // its controls have settled.
                        fixtureInfo.UpdateFixtureTracking();
                        fixtureInfo.OnSelfUpdated();
                    }
                }
            }
        }

        #endregion        
        #region Handlecontroller support infrastructure

        #region Interface IHandleFunctionProvider

        public StateInfo GetInfo(Handle handle)
        {
            // The direct cast throws InvalidCastException for any other handle type. This provider
            // is registered only for CueControlHandle.
            CueControlHandle cueControlHandle = (CueControlHandle)handle;

            return GetCueControlInfo(cueControlHandle.CueId, cueControlHandle.FixtureId, cueControlHandle.ControlId);
        }

        public void RegisterInfoClient(object client, Handle handle)
        {
            //Nothing to do
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            //Nothing to do
        }

        /// <summary>
        /// The metadata getters below return empty strings, zero, AcwColour.Empty or false, and
        /// their setters do nothing.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            return string.Empty;
        }

        public void Delete(AcwTransactionToken token, Handle handle)
        {
        }

        public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
        {
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
        }
        /// <summary>
        /// Returning false means no group accepts these handles.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return false;
        }

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
        }

        public string GetLegend(Handle handle)
        {
            return string.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
        }

        public int GetIconId(Handle handle)
        {
            return 0;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            return (AcwUserNumber)0;
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return (AcwUserNumber)0;
        }

        /// <summary>
        /// Reports that user numbers cannot be set, which matches the empty SetUserNumber and
        /// SetUserNumbers methods.
        /// </summary>
        public bool CanSetUserNumber
        {
            get { return false; }
        }

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
        }

        /// <summary>
        /// The mapping and lookup methods from here on return null rather than empty collections,
        /// so callers must handle null.
        /// </summary>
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
            return null;
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }

        public Handle GetHandleFromId(int id)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Clears the handle cache after the base reset, so later GetHandle calls create and claim
        /// new handles.
        /// </summary>
        public override void Reset()
        {
            // cleanup
            base.Reset();
            handles.Clear();
        }
        
        /// <summary>
        /// Holds at most one handle per key; all access goes through lock(handles).
        /// </summary>
        private Dictionary<PlaybackCueFixtureControlKey, CueControlHandle> handles = new Dictionary<PlaybackCueFixtureControlKey,CueControlHandle>();

        /// <summary>
        /// Returns a handle only when the info item is already cached. Example: asking for cue 2,
        /// fixture 5, control 1 before that item exists returns null. The first successful call
        /// creates the handle, claims it through ClaimHandleLight and caches it, and later calls
        /// return that same instance.
        /// </summary>
        public CueControlHandle GetHandle(int cueId, int fixtureId, int controlId)
        {
            PlaybackCueFixtureControlKey key = new PlaybackCueFixtureControlKey(cueId, fixtureId, controlId);

            StateInfo info = null;
            if (TryGetInfoItem(key, out info))
            {
                CueControlHandle handle;
                lock (handles)
                {
                    if (!handles.TryGetValue(key, out handle))
                    {
                        handle = new CueControlHandle(cueId, fixtureId, controlId);
                        handleController.ClaimHandleLight(handle);
                        handles.Add(key, handle);
                    }
                }
                return handle;
            }
            else
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Empty: handles are created on demand by GetHandle and are not synchronised here.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
        }

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            // Always throws NotImplementedException.
            throw new NotImplementedException();
        }
    }
}
