/*
 * Keeps a cache of state items, one per cue, fixture and control, and fills each item from the
 * Titan cue library client that is fetched when the session raises Connected. A bulk refresh marks
 * each fixture's known controls for removal, fetches the current controls in one server call,
 * refreshes or creates an item per control, and then drops the controls that were not returned.
 * After each refresh, the item's live level, delay and fade palette references are re-resolved
 * through the palette controller. Most handle-function members do nothing or return empty values,
 * apart from GetInfo and GetHandle, which create one CueControlHandle per key on demand.
 * TitanCueLibrary stays null until Connected fires, so updates depend on a connected session.
 */
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;
using Weltezo.General.ExceptionHandling;
using System.ServiceModel;
using Acw = Weltezo.Acw;
using AT = Weltezo.Acw.Titan;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controller for playback cue control information and handles.
    /// </summary>
    public class PlaybackCueControlController : InfoController<PlaybackCueFixtureControlKey>, ITitanController, IHandleFunctionProvider
    {
        /// <summary>
        /// Used by SetControlFunctions to look up the function info for a fixture's control.
        /// </summary>
        private FixtureController fixtureController;
        private PaletteController paletteController;
        private HandleController handleController;
        /// <summary>
        /// Holds one handle per key so repeated GetHandle calls return the same instance. It is
        /// guarded by locking on the dictionary itself and emptied by Reset.
        /// </summary>
        private Dictionary<PlaybackCueFixtureControlKey, CueControlHandle> handles = new Dictionary<PlaybackCueFixtureControlKey,CueControlHandle>();
        private ITitanSession session;
        /// <summary>
        /// Set when the session connects and cleared when it disconnects; TitanCueLibrary reads the
        /// client through it.
        /// </summary>
        private TitanClientAdaptor<AT.ICueLibrary, Weltezo.Acw.INullInterface> cueLibraryClient;

        /// <summary>
        /// Creates the controller.
        /// </summary>
        public PlaybackCueControlController()
            : base(true)
        {
        }

        /// <summary>
        /// Controller for fixtures.
        /// </summary>
        public FixtureController Fixtures
        {
            get { return this.fixtureController; }
            set
            {
                // The field is assigned only when a different reference is given.
                if(this.fixtureController != value)
                {
                    this.fixtureController = value;
                }
            }
        }

        /// <summary>
        /// Controller for palettes.
        /// </summary>
        public PaletteController Palettes
        {
            get { return this.paletteController; }
            set
            {
                if(this.paletteController != value)
                {
                    this.paletteController = value;
                }
            }
        }

        /// <summary>
        /// <see cref="Weltezo.Titan.Controllers.Handles.HandleController"/> for handle support.
        /// </summary>
        public HandleController Handles
        {
            get { return this.handleController; }
            set
            {
                if(this.handleController != value)
                {
                    this.handleController = value;
                    // Registration runs only when a different, non-null controller is assigned, so
                    // assigning the same instance again does not register this controller a second
                    // time for CueControlHandle.
                    if(this.handleController != null)
                    {
                        this.handleController.RegisterHandleActionsController(typeof(CueControlHandle), this);
                    }
                }
            }
        }

        /// <summary>
        /// No interfaces are registered here; the cue library client is obtained in
        /// OnSessionConnected instead.
        /// </summary>
        public override void RegisterInterfaces()
        {
        }

        /// <summary>
        /// Refreshes the currently used properties if out of date.
        /// </summary>
        protected override void RefreshProperties()
        {
            //Empty
        }

        /// <summary>
        /// Returns a new created info item of the right type.
        /// </summary>
        /// <returns>An empty cue control state info item.</returns>
        protected override StateInfo CreateInfoItem()
        {
            PlaybackCueControlStateInfo info = new PlaybackCueControlStateInfo();
            // Every item created through this method is subscribed, so a palette change on any
            // cached item can trigger a refresh of that item.
            info.PaletteUpdated += new EventHandler<PlaybackCueStateInfo.CueUpdatedEventArgs>(newInfo_PaletteChanged);
            return info;
        }

        /// <summary>
        /// The key is rebuilt from the item's server data, so an item that has not received server
        /// data yet is ignored. A refresh is queued only when the event's CurrentControls contains
        /// this key.
        /// </summary>
        private void newInfo_PaletteChanged(object sender, PlaybackCueStateInfo.CueUpdatedEventArgs args)
        {
            PlaybackCueControlStateInfo info = sender as PlaybackCueControlStateInfo;
            if(info != null && info.PlaybackCueControlInfo != null)
            {
                var key = new PlaybackCueFixtureControlKey(info.PlaybackCueControlInfo);
                if(args.CurrentControls.Contains(key))
                {
                    this.UpdateInfoItemAsync(key);
                }
            }
        }

        /// <summary>
        /// Overwrites Functions with the fixture controller's info for this control's fixture id
        /// and control id, so PlaybackCueControlInfo must already be set.
        /// </summary>
        private void SetControlFunctions(ref PlaybackCueControlStateInfo controlInfo)
        {
            controlInfo.Functions = Fixtures.GetFixtureControlFunctionInfo(controlInfo.PlaybackCueControlInfo.FixtureId, controlInfo.PlaybackCueControlInfo.Id);
        }

        /// <summary>
        /// Updates the specified info item's data structures.
        /// </summary>
        /// <param name="key">The key of the entry to update.</param>
        /// <param name="info">The cue control state info item to update.</param>
        protected override void UpdateInfoItemMarshalled(PlaybackCueFixtureControlKey key, StateInfo info)
        {
            // A direct cast, so an item of any other type throws InvalidCastException before the
            // try block is reached.
            PlaybackCueControlStateInfo dInfo = (PlaybackCueControlStateInfo)info;

            try
            {
                // The previous server data is kept so that UpdateInfoPalettes can tell whether a
                // palette id changed.
                AT.PlaybackCueControlInformation oldControlInfo = dInfo.PlaybackCueControlInfo;
                dInfo.PlaybackCueControlInfo = this.TitanCueLibrary.GetCueControlInformation(key.CueId, key.FixtureId, key.ControlId);

                // Functions are fetched only while unset, so later refreshes reuse the first
                // result.
                if(dInfo.Functions == null)
                {
                    this.SetControlFunctions(ref dInfo);
                }

                // On the first fill the old data is null, so the new data is passed in its place.
                // The ids then compare equal, and a palette is fetched only where none is assigned
                // yet.
                this.UpdateInfoPalettes(dInfo, oldControlInfo ?? dInfo.PlaybackCueControlInfo);
                dInfo.OnSelfUpdated();
            }
            catch(FaultException<AT.TitanNotFoundException> e)
            {
                // A not-found fault means the control no longer exists on the server, so it is
                // logged at information level and the item is deleted from the cache.
                ExceptionManager.LogException(e, TraceEventType.Information);
                this.InfoItemDeleted(key);
            }
            catch(CommunicationException e)
            {
                // Other communication failures are only logged, and the item keeps the data it had
                // before the call.
                ExceptionManager.LogException(e, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// The current data is read from cueControlInfo; the second argument is what callers pass
        /// as the previous data. For example, if the live level playback id is now 5 and was 3, the
        /// ids differ and palette 5 is fetched with a forced async update. If it was already 5 and
        /// a palette is set, that palette is kept. A missing component, or an id of 0 or less,
        /// clears that palette.
        /// </summary>
        private void UpdateInfoPalettes(PlaybackCueControlStateInfo cueControlInfo, AT.PlaybackCueControlInformation newControlInfo)
        {
            // With no palette controller, all three palette references are left unchanged.
            if(this.Palettes != null)
            {
                if (cueControlInfo.PlaybackCueControlInfo != null)
                {
                    if (cueControlInfo.PlaybackCueControlInfo.HasLiveLevel() && cueControlInfo.PlaybackCueControlInfo.LiveLevel.PaletteIds.PlaybackId > 0)
                    {
                        int playbackId = cueControlInfo.PlaybackCueControlInfo.LiveLevel.PaletteIds.PlaybackId;
                        // If the previous info has no live level, the current id is kept, so no refetch
                        // is triggered.
                        int newPlaybackId = newControlInfo.HasLiveLevel() ? newControlInfo.LiveLevel.PaletteIds.PlaybackId : playbackId;
                        if (cueControlInfo.ValuePalette == null || playbackId != newPlaybackId)
                        {
                            cueControlInfo.ValuePalette = this.Palettes.GetInfo(playbackId, GetInfoOptions.ForceAsyncUpdate);
                        }
                    }
                    else { cueControlInfo.ValuePalette = null; }

                    // The delay palette follows the same rule as the value palette, using the
                    // delay palette ids from Times.
                    if (cueControlInfo.PlaybackCueControlInfo.HasDelay() && cueControlInfo.PlaybackCueControlInfo.Times.Delay.PaletteIds.PlaybackId > 0)
                    {
                        int playbackId = cueControlInfo.PlaybackCueControlInfo.Times.Delay.PaletteIds.PlaybackId;
                        int newPlaybackId = newControlInfo.HasDelay() ? newControlInfo.Times.Delay.PaletteIds.PlaybackId : playbackId;
                        if (cueControlInfo.DelayPalette == null || playbackId != newPlaybackId)
                        {
                            cueControlInfo.DelayPalette = this.Palettes.GetInfo(playbackId, GetInfoOptions.ForceAsyncUpdate);
                        }
                    }
                    else { cueControlInfo.DelayPalette = null; }
                        
                    // The fade palette follows the same rule, using the fade palette ids from
                    // Times.
                    if (cueControlInfo.PlaybackCueControlInfo.HasFade() && cueControlInfo.PlaybackCueControlInfo.Times.Fade.PaletteIds.PlaybackId > 0)
                    {
                        int playbackId = cueControlInfo.PlaybackCueControlInfo.Times.Fade.PaletteIds.PlaybackId;
                        int newPlaybackId = newControlInfo.HasFade() ? newControlInfo.Times.Fade.PaletteIds.PlaybackId : playbackId;
                        if (cueControlInfo.FadePalette == null || playbackId != newPlaybackId)
                        {
                            cueControlInfo.FadePalette = this.Palettes.GetInfo(playbackId, GetInfoOptions.ForceAsyncUpdate);
                        }
                    }
                    else { cueControlInfo.FadePalette = null; }
                }
                else
                {
                    // With no server data there is nothing to resolve, so all three palettes are
                    // cleared.
                    cueControlInfo.ValuePalette = null;
                    cueControlInfo.FadePalette = null;
                    cueControlInfo.DelayPalette = null;
                }
            }
        }

        /// <summary>
        /// Unique name for the list in the xml file.
        /// </summary>
        public override string XmlNodeName
        {
            // The name under which this controller's list is written to and read from XML.
            get { return "playbackCueFixtureController"; }
        }

        /// <summary>
        /// Gets or sets the Titan session.
        /// </summary>
        public ITitanSession Session
        {
            get => this.session;
            set
            {
                // unmap from the former session
                if(this.session != null)
                {
                    // Handlers are removed from the old session before the new one is stored, so
                    // reassigning the same session does not subscribe it twice.
                    this.session.Connected -= OnSessionConnected;
                    this.session.Disconnected -= OnSessionDisconnected;
                }

                this.session = value;

                // map to the later session
                if(this.session != null)
                {
                    // Only the Connected and Disconnected events are subscribed here. The cue
                    // library client is obtained when Connected fires, not at assignment.
                    this.session.Connected += OnSessionConnected;
                    this.session.Disconnected += OnSessionDisconnected;
                }

                // update this controller's children as well
                foreach(var child in this.childControllers)
                {
                    // Child controllers that implement ITitanController receive the same session,
                    // including null.
                    if(child is ITitanController child_titan_controller)
                    {
                        child_titan_controller.Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Null while no client is held, that is, before a connection or after a disconnection.
        /// </summary>
        public virtual AT.ICueLibrary TitanCueLibrary => this.cueLibraryClient?.Client;

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // Asks the currently assigned session for a cue library client, replacing any client
            // held before.
            this.cueLibraryClient = this.Session.GetClient<AT.ICueLibrary>();
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Dropping the client makes TitanCueLibrary return null until the next connection.
            this.cueLibraryClient = null;
        }

        /// <summary>
        /// Gets information about a cue control.
        /// </summary>
        /// <param name="cueId">The cue id.</param>
        /// <param name="fixtureId">The fixture id (the selection).</param>
        /// <param name="controlId">The control id.</param>
        /// <returns>The cue control state info.</returns>
        public PlaybackCueControlStateInfo GetCueControlInfo(int cueId, int fixtureId, int controlId)
        {
            // The result of GetInfoItem is cast directly to the cue control item type for the
            // given cue, fixture and control key.
            return (PlaybackCueControlStateInfo ) GetInfoItem(new PlaybackCueFixtureControlKey(cueId, fixtureId, controlId));
        }

        /// <summary>
        /// Updates the control information for a cue fixture.
        /// </summary>
        /// <param name="fixtureStateInfo">The cue fixture to update.</param>
        public void UpdateCueControls(PlaybackCueFixtureStateInfo fixtureStateInfo)
        {
            // A single fixture is wrapped in a dictionary keyed by its fixture id, so the count is
            // always 1 and the shared processing path is reused.
            var fixturesToUpdate = new[] { fixtureStateInfo }.ToDictionary(f => f.FixtureId);
            if(fixturesToUpdate.Count > 0)
            {
                int cueId = fixturesToUpdate.Values.First().CueId;
                this.ProcessUpdateCueControls(cueId, fixturesToUpdate);
            }
        }

        /// <summary>
        /// Updates the control information for cue fixtures asynchronously.
        /// </summary>
        /// <param name="fixturesToUpdate">The cue fixtures to update, by fixture id.</param>
        public void UpdateCueControlsAsync(Dictionary<int, PlaybackCueFixtureStateInfo> fixturesToUpdate)
        {
            if(fixturesToUpdate.Count > 0)
            {
                int cueId = fixturesToUpdate.Values.First().CueId;
                // The work is queued through UniqueInvoke keyed by the cue id taken from the first
                // fixture.
                this.UniqueInvoke(cueId, new Action(() => this.ProcessUpdateCueControls(cueId, fixturesToUpdate)));
            }
        }

        /// <summary>
        /// Updates the control information for cue fixtures.
        /// </summary>
        /// <param name="fixturesToUpdate">The cue fixtures to update, by fixture id.</param>
        public void UpdateCueControls(Dictionary<int, PlaybackCueFixtureStateInfo> fixturesToUpdate)
        {
            if(fixturesToUpdate.Count > 0)
            {
                int cueId = fixturesToUpdate.Values.First().CueId;
                this.ProcessUpdateCueControls(cueId, fixturesToUpdate);
            }
        }

        /// <summary>
        /// All fixtures in the dictionary are fetched under the one cueId passed in, and the
        /// dictionary keys are the fixture ids sent to the server.
        /// </summary>
        protected void ProcessUpdateCueControls(int cueId, Dictionary<int, PlaybackCueFixtureStateInfo> fixturesToUpdate)
        {
            if(fixturesToUpdate.Count > 0)
            {
                PlaybackCueControlStateInfo info = null;

                //Mark all current controls for removal
                foreach(PlaybackCueFixtureStateInfo cueFixtureInfo in fixturesToUpdate.Values)
                {
                    // Each fixture item is locked while its ControlMap and PendingRemove are
                    // changed, so other threads see these changes under the same lock.
                    lock(cueFixtureInfo)
                    {
                        // Any control still pending after the fetch below is treated as removed
                        // from the cue.
                        cueFixtureInfo.SetPendingRemove();
                    }
                }

                // A single server call returns the controls of all requested fixtures, with all
                // record fields.
                foreach(AT.PlaybackCueControlInformation cinfo in this.TitanCueLibrary.GetCueControlInformationForFixtures(cueId, fixturesToUpdate.Keys.ToList(), AT.AcwRecordMask.All))
                {
                    // The key uses the ActiveCue reported by the server rather than the cueId
                    // argument.
                    PlaybackCueFixtureControlKey controlKey = new PlaybackCueFixtureControlKey(cinfo.ActiveCue, cinfo.FixtureId, cinfo.Id);

                    // The dictionary indexer throws KeyNotFoundException if the server returns a
                    // fixture that was not requested.
                    PlaybackCueFixtureStateInfo cueFixtureInfo = fixturesToUpdate[cinfo.FixtureId];

                    lock(cueFixtureInfo)
                    {
                        AT.PlaybackCueControlInformation oldControlInfo = null;
                        // An existing item is updated in place, so anyone holding a reference to
                        // it sees the new data.
                        if(this.TryGetInfoItem(controlKey, out StateInfo outInfo))
                        {
                            info = outInfo as PlaybackCueControlStateInfo;

                            if(info.Functions == null)
                            {
                                this.SetControlFunctions(ref info);
                            }

                            // The previous server data is kept so UpdateInfoPalettes can compare
                            // its palette ids against the new data.
                            oldControlInfo = info.PlaybackCueControlInfo;
                            info.PlaybackCueControlInfo = cinfo;
                            info.OnSelfUpdated();
                        }
                        else // Create new data
                        {
                            // Creating the item through CreateInfoItem subscribes its
                            // PaletteUpdated event, as for any other new item.
                            info = this.CreateInfoItem() as PlaybackCueControlStateInfo;
                            info.PlaybackCueControlInfo = cinfo;
                            this.SetControlFunctions(ref info);
                            this.AddInfoItem(controlKey, info);
                        }

                        // Same rule as in UpdateInfoPalettes: new items pass their own data, so
                        // only missing palettes are fetched.
                        this.UpdateInfoPalettes(info, oldControlInfo ?? info.PlaybackCueControlInfo);
                        // The control is added to the fixture's map and taken off the pending
                        // list, which keeps it from the removal pass below.
                        cueFixtureInfo.ControlMap[controlKey.ControlId] = info;
                        cueFixtureInfo.PendingRemove.Remove(controlKey.ControlId);
                    }
                }

                //Remove orphan infos
                foreach(PlaybackCueFixtureStateInfo cueFixtureInfo in fixturesToUpdate.Values)
                {
                    lock(cueFixtureInfo)
                    {
                        // Leftover ids are removed both from the fixture's map and from the
                        // controller's cache. The key is built from the fixture item's own cue id.
                        foreach(int controlId in cueFixtureInfo.PendingRemove)
                        {
                            cueFixtureInfo.ControlMap.Remove(controlId);
                            PlaybackCueFixtureControlKey key = new PlaybackCueFixtureControlKey(cueFixtureInfo.CueId, cueFixtureInfo.FixtureId, controlId);
                            this.RemoveInfoItem(key);
                        }

                        // Cleared so that the next update starts with an empty pending list.
                        cueFixtureInfo.PendingRemove.Clear();

                        //Update the tracking flags for this fixture
                        cueFixtureInfo.UpdateFixtureTracking();
                        // The fixture item is notified once per update, after its tracking flags
                        // reflect the final control set.
                        cueFixtureInfo.OnSelfUpdated();
                    }
                }
            }
        }

        public StateInfo GetInfo(Handle handle)
        {
            // A direct cast, so a handle of any other type throws InvalidCastException.
            CueControlHandle cHandle = (CueControlHandle)handle;

            return this.GetCueControlInfo(cHandle.CueId, cHandle.FixtureId, cHandle.ControlId);
        }

        /// <summary>
        /// Client registration is not tracked for cue control handles.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
        }

        /// <summary>
        /// Cue control handles have no description, in either the short or the long form.
        /// </summary>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            return String.Empty;
        }

        /// <summary>
        /// No sequential user number mapping is produced; callers receive null.
        /// </summary>
        public Dictionary<int, AT.AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AT.AcwUserNumber start, bool first)
        {
            return null;
        }
        /// <summary>
        /// Deleting cue control handles has no effect.
        /// </summary>
        public void Delete(Weltezo.Acw.AcwTransactionToken token, IEnumerable<Handle> handles)
        {

        }

        /// <summary>
        /// Copying cue control handles has no effect.
        /// </summary>
        public void Copy(Weltezo.Acw.AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {

        }

        public void Move(Weltezo.Acw.AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            //Do nothing
        }

        public void Link(Weltezo.Acw.AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            //Do nothing
        }

        /// <summary>
        /// No group accepts a cue control handle.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return false;
        }

        /// <summary>
        /// Notes, legends, icons and halos cannot be stored; the getters return an empty string, 0
        /// or AcwColour.Empty.
        /// </summary>
        public void SetNotes(Weltezo.Acw.AcwTransactionToken token, Handle handle, string newNotes)
        {

        }

        public string GetNotes(Handle handle)
        {
            return String.Empty;
        }

        public void SetLegend(Weltezo.Acw.AcwTransactionToken token, Handle handle, string newLegend)
        {

        }

        public string GetLegend(Handle handle)
        {
            return String.Empty;
        }

        public void SetIconId(Weltezo.Acw.AcwTransactionToken token, Handle handle, int iconId)
        {

        }

        public int GetIconId(Handle handle)
        {
            return 0;
        }

        public void SetHalo(Weltezo.Acw.AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {

        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        /// <summary>
        /// User numbers are not supported: the number is 0, no number counts as free, and the next
        /// free number is 0.
        /// </summary>
        public AT.AcwUserNumber GetUserNumber(Handle handle)
        {
            return 0;
        }

        public bool IsUserNumberFree(Handle handle, AT.AcwUserNumber userNumber)
        {
            return false;
        }

        public AT.AcwUserNumber GetNextFreeUserNumber(Handle handle, AT.AcwUserNumber start)
        {
            return 0;
        }

        /// <summary>
        /// Reports false, so the user number setters below have no effect.
        /// </summary>
        public bool CanSetUserNumber
        {
            get { return false; }
        }

        public void SetUserNumber(Weltezo.Acw.AcwTransactionToken token, Handle handle, AT.AcwUserNumber userNumber)
        {

        }

        public void SetUserNumbers(Weltezo.Acw.AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AT.AcwUserNumber> idToUserNumber)
        {

        }

        /// <summary>
        /// Null is returned for user number mappings.
        /// </summary>
        public Dictionary<int, AT.AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }


        /// <summary>
        /// Handle enumeration and lookup by user number or id are not offered; these return null.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return null;
        }        

        public Handle GetHandleFromUserNumber(AT.AcwUserNumber userNumber)
        {
            return null;
        }

        public Handle GetHandleFromId(int id)
        {
            return null;
        }

        /// <summary>
        /// Quick assignment yields an empty sequence rather than null.
        /// </summary>
        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handle>();
        }

        public override void Reset()
        {
            // The base cache is reset first, then the handle map is emptied, so handles created
            // earlier are not returned afterwards.
            base.Reset();
            this.handles.Clear();
        }

        /// <summary>
        /// Returns the cached handle when one exists. Otherwise it creates one only if an item for
        /// the key exists in the cache, and returns null if none does.
        /// </summary>
        public CueControlHandle GetHandle(int cueId, int fixtureId, int controlId)
        {
            PlaybackCueFixtureControlKey controlKey = new PlaybackCueFixtureControlKey(cueId, fixtureId, controlId);
            CueControlHandle handle;

            lock(this.handles)
            {
                //First check map
                if(this.handles.TryGetValue(controlKey, out handle))
                {
                    return handle;
                }
            }

            //Exists on titan?
            if(this.InfoItemExists(controlKey))
            {
                //Create and assign new one
                lock(this.handles)
                {
                    if(!this.handles.TryGetValue(controlKey, out handle))
                    {
                        handle = new CueControlHandle(cueId, fixtureId, controlId);
                        // The new handle is claimed with the handle controller before it is
                        // cached, which relies on Handles having been set.
                        this.handleController.ClaimHandleLight(handle);
                        this.handles.Add(controlKey, handle);
                    }
                }                

                return handle;
            }

            return null;
        }
        /// <summary>
        /// There is nothing to synchronise with Titan for cue control handles.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {

        }

        public Handle MutateHandle(Weltezo.Acw.AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            // Cue control handles cannot be converted to any other handle type; every call throws.
            throw new NotSupportedException();
        }
    }
}
