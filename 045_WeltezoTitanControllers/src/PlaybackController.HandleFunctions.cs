/*
 * Implements the handle-function side of the playback controller, mapping menu and handle
 * operations on cue, chase and cue list handles onto calls to the server-side cue library. Delete,
 * copy, link, rename, icon, halo and user-number requests are turned into library calls and then
 * into updates of the local handle claims and the per-type collections. The read accessors prefer
 * cached playback info on the handle and fall back to empty values when no info has arrived. The
 * Titan section keeps the connection state: a session's Connected event fetches the library
 * clients and subscribes to playback and master events, and Disconnected drops them, so most
 * library calls here need a connected session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.IntensityMasters.Events;
using Weltezo.Acw.Titan.Playbacks;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using System.Collections.Concurrent;
using Weltezo.General.Utilities.Threading;

namespace Weltezo.Titan.Controllers
{
    public partial class PlaybackController : DistributedController, IHandleFunctionProvider, ITitanController, IDisposable
    {
        #region Menu Provider

        #region IHandleFunctionProvider Members

        /// <summary>
        /// Gets the description for a specified handle.
        /// </summary>
        /// <param name="handle">The handle for which to retrieve a description.</param>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            // The handle's type picks the prefix ("Cue", "Chase", "Cue List" or "Playback"). A
            // stored name then either replaces the text or is appended with the user number. For a
            // memory handle numbered 5 and named Blue, the long form is "Cue 5 'Blue'" and the
            // short form is "Blue". With no name, both forms give "Cue 5".
            PlaybackHandle ph = handle as PlaybackHandle;
            var playbackInfo = this.GetPlaybackInfo(ph);

            string result = "";
            if (ph is MemoryHandle)
            {
                result += "Cue";
            }
            else if (ph is ChaseHandle)
            {
                result += "Chase";
            }
            else if (ph is CueListHandle)
            {
                result += "Cue List";
            }
            else
            {
                result += "Playback";
            }

            // The null-conditional chain means missing state info and a missing playback info are
            // treated the same as an empty name.
            if (!string.IsNullOrEmpty(playbackInfo?.PlaybackInfo?.Name))
            {
                if (shortDescription)
                {
                    result = playbackInfo.PlaybackInfo.Name;
                }
                else
                {
                    // The short form drops the type prefix and user number completely, so two
                    // playbacks with the same name give identical short descriptions.
                    result += String.Format(" {0} '{1}'", ph.UserNumber, playbackInfo.PlaybackInfo.Name);
                }
            }
            else
            {
                result += String.Format(" {0}", ph.UserNumber);
            }
            return result;
        }

        /// <summary>
        /// Deletes playback cue from cue library.
        /// </summary>
        /// <param name="handles">The handles of the playbacks to delete.</param>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            foreach (Handle handle in handles)
            {
                // The hard cast throws InvalidCastException for any handle that is not a playback
                // handle, which ends the loop partway through.
                PlaybackHandle ph = (PlaybackHandle)handle;

                // A playback id of zero means no server playback is behind the handle, so the
                // handle is skipped with no release, delete or events.
                if (ph.PlaybackId != 0)
                {
                    // First clean up any handle claims
                    handleController.ReleaseHandle(token, ph);

                    var playbackInfo = this.GetPlaybackInfo(ph);

                    // Check playback present and correct type (editing multiple types can leave stuff behind)
                    try
                    {
                        // Checking existence first avoids asking the server to delete something
                        // that is already gone. A fault is only logged, so the local cleanup below
                        // still runs and the remaining handles are still processed.
                        if (TitanCueLibrary.PlaybackExists(ph.PlaybackId))
                        {
                            TitanCueLibrary.DeletePlayback(token, ph.PlaybackId, this.Session.ClientId);
                        }
                    }
                    catch (FaultException fe)
                    {
                        ExceptionManager.LogException(fe, TraceEventType.Error);
                    }

                    // Each per-type collection is told that the id no longer exists so it can drop
                    // its cached entry. A plain playback handle that is not one of the three types
                    // gets no collection notification.
                    if (ph is MemoryHandle)
                    {
                        Memories.PlaybackNotFound(ph.PlaybackId);
                    }
                    else if (ph is ChaseHandle)
                    {
                        Chases.PlaybackNotFound(ph.PlaybackId);
                    }
                    else if (ph is CueListHandle)
                    {
                        CueLists.PlaybackNotFound(ph.PlaybackId);
                    }
                    // Deactivation is raised before deletion, so listeners see the playback stop
                    // before it is removed.
                    OnPlaybackDeactivated(handle as PlaybackHandle, true, false);
                    OnPlaybackDeleted(((PlaybackHandle)handle).PlaybackId);
                }
            }
        }

        /// <summary>
        /// Copy playbacks to a destination group and page
        /// </summary>
        /// <param name="srcHandles">
        /// Source playbacks to be copied, each with its destination index.
        /// </param>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destinationGroup, int destPage, bool copyLegend)
        {
            // Copy the cue
            foreach (HandleAndDestinationIndex hdi in srcHandles)
            {
                // Handles that are not playback handles are skipped silently rather than rejected.
                var ph = hdi.Handle as PlaybackHandle;
                if (ph != null)
                {
                    try
                    {
                        // The server creates the copy and returns its new id. The legend is then
                        // copied by renaming the new playback to the source's current name.
                        int newTitanId = TitanCueLibrary.CopyPlayback(token, ph.PlaybackId, this.Session.ClientId);

                        if (copyLegend)
                        {
                            TitanCueLibrary.RenamePlayback(token, newTitanId, GetPlaybackName(ph.PlaybackId));
                        }

                        // Creating and claiming the destination handle inside the handle
                        // controller's lock keeps another claim from taking the same group, page
                        // and index in between. For example, group M, page 1, index 4 gives the
                        // slot M.1.4.
                        lock (handleController.SyncRoot)
                        {
                            // Get the handle for the destination cue, for example M.1.4
                            PlaybackHandle dh = ph.NewMatchingPlaybackHandle(destinationGroup, destPage, hdi.DestinationIndex, newTitanId);

                            ClaimHandle(token, dh);
                            dh.CopyProperties(ph);
                        }
                    }
                    catch (FaultException<TitanException> fe)
                    {
                        // A fault aborts the remaining copies. Playbacks already copied earlier in
                        // the loop keep their new server entries and claimed handles.
                        throw new ObvolinMenuErrorReportException("Unable to copy Playback.", fe);
                    }
                }
            }
        }

        /// <summary>
        /// Move a playback handle
        /// </summary>
        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            // Moving only changes where the handle sits. No server call is made here, and the swap
            // behaviour is left entirely to the handle controller.
            handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        /// <summary>
        /// Copy a playback as a linked playback
        /// </summary>
        /// <param name="srcHandle">
        /// Source playback to be copied for example 'Cue S.4.1'.
        /// </param>
        /// <param name="destinationPlaybackIndex">
        /// The destination index where to place the linked playback.
        /// </param>
        public void Link(AcwTransactionToken token, Handle srcHandle, string destinationGroup, int destPage, int destinationPlaybackIndex)
        {
            PlaybackHandle ph = (srcHandle as PlaybackHandle);
            if (ph != null)
            {
                try
                {
                    // The server stores a linked playback rather than an independent copy and
                    // returns the id used for the new handle. Unlike Copy, the legend is not
                    // changed and the claim is not taken under the handle controller's lock.
                    int newTitanId = TitanCueLibrary.StoreLinkedPlayback(token, ph.PlaybackId, this.Session.ClientId);

                    PlaybackHandle dh = ph.NewMatchingPlaybackHandle(destinationGroup, destPage, destinationPlaybackIndex, newTitanId);

                    ClaimHandle(token, dh);
                    dh.CopyProperties(ph);
                }
                catch (FaultException<TitanException> fe)
                {
                    throw new ObvolinMenuErrorReportException("Unable to link-copy Playback.", fe);
                }
            }
        }

        /// <summary>
        /// The menu action variant checks group membership for the playback handle type through the
        /// handle controller, not through the property list used by the overload below.
        /// </summary>
        [MenuAction("IsAllowedGroup", typeof(TestStringHandler))]
        public bool IsAllowedGroup(string groupName)
        {
            return handleController.IsAllowedGroup<PlaybackHandle>(groupName);
        }

        public bool IsAllowedGroup(Handle handle, string group)
        {
            // The allowed groups come from a provider property string split into a list. The match
            // is an exact, case-sensitive string comparison, and the handle argument plays no part
            // in it. A missing or empty property allows no group.
            string propString = this.Provider.GetPropertyString("Global.PlaybackHandleGroups");
            if (!String.IsNullOrEmpty(propString))
            {
                foreach (string membershipGroup in ActionParameter.SplitStringList(propString, true))
                {
                    if (membershipGroup.Equals(group))
                    {
                        return true;
                    }
                }
            }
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
            // The legend is the playback's name on the server, so setting it renames the playback
            // there. The cached info that GetLegend reads changes only when the update comes back
            // from the server.
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;
            TitanCueLibrary.RenamePlayback(token, playbackHandle.PlaybackId, newLegend);
        }

        public string GetLegend(Handle handle)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;
            var info = playbackHandle.Info;

            if (info == null ||
                info.PlaybackInfo == null ||
                string.IsNullOrEmpty(info.PlaybackInfo.Name))
            {
                // Without a stored name, the handle's own description is shown instead, so a
                // legend is never empty just because info has not arrived.
                return playbackHandle.Description;
            }
            return info.PlaybackInfo.Name;
        }
        
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;
            if (playbackHandle != null)
            {
                // The icon goes through UpdatePlaybackProperty, while the halo below calls the
                // library's property setter directly. The null test only catches a null handle,
                // because a handle of another type already throws at the cast.
                UpdatePlaybackProperty(token, playbackHandle.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.IconId, iconId));
            }
        }

        public int GetIconId(Handle handle)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;
            var info = playbackHandle.Info;

            if (info == null || info.PlaybackInfo == null)
            {
                // Zero is returned when no playback info is cached, so it cannot be told apart
                // from an icon id of zero.
                return 0;
            }
            return info.PlaybackInfo.IconId;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;

            if (playbackHandle != null)
            {
                TitanCueLibrary.SetPlaybackPropertyValue(token, playbackHandle.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.Halo, newHalo));
            }
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            // The info comes through GetInfo, so a non-playback handle throws at the cast inside
            // it rather than reaching the null check.
            PlaybackStateInfo info = GetInfo(handle) as PlaybackStateInfo;
            if (info != null && info.PlaybackInfo != null)
            {
                // The view decides which colour to show from the stored halo, with AcwColour.Empty
                // passed as the second colour.
                return haloView.GetDisplayHalo(info.PlaybackInfo.Halo, AcwColour.Empty);
            }
            else
            {
                return AcwColour.Empty;
            }

        }

        /// <summary>
        /// Get state for playback.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public StateInfo GetInfo(Handle handle)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;

            // State info comes from GetPlaybackInfo, which DeRegisterInfoClient and the other
            // accessors here also rely on.
            return GetPlaybackInfo(playbackHandle);
        }

        public void RegisterInfoClient(object client, Handle handle)
        {
            // Registration is routed to the collection for the handle's type. Programmer handles
            // are accepted and ignored, and any other handle type throws.
            if (handle is ChaseHandle)
            {
                Chases.RegisterInfoClient(client, handle as ChaseHandle);
            }
            else if (handle is MemoryHandle)
            {
                Memories.RegisterInfoClient(client, handle as MemoryHandle);
            }
            else if (handle is CueListHandle)
            {
                CueLists.RegisterInfoClient(client, handle as CueListHandle);
            }
            else if (handle is ProgrammerHandle)
            {
                //Nothing to do here, programmer should handle itself
            }
            else
            {
                throw new ObvolinExpertPanelException("Operation not implemented");
            }
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            // This mirrors RegisterInfoClient, so a client registered through one collection is
            // removed through the same collection.
            if (handle is ChaseHandle)
            {
                Chases.DeRegisterInfoClient(client, handle as ChaseHandle);
            }
            else if (handle is MemoryHandle)
            {
                Memories.DeRegisterInfoClient(client, handle as MemoryHandle);
            }
            else if (handle is CueListHandle)
            {
                CueLists.DeRegisterInfoClient(client, handle as CueListHandle);
            }
            else if (handle is ProgrammerHandle)
            {
                //Nothing to do here, programmer should handle itself
            }
            else
            {
                throw new ObvolinExpertPanelException("Opertation not implemented");
            }
        }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            PlaybackHandle playbackHandle = (PlaybackHandle)handle;
            var info = playbackHandle.Info;
            // An empty user number is returned until playback info is available for the handle.
            if (info != null && info.PlaybackInfo != null)
            {
                return info.PlaybackInfo.UserNumber;
            }
            else
            {
                return AcwUserNumber.Empty;
            }
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            // Check if the user number is the same as the handles user number - saves a server query
            PlaybackHandle playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                var info = playbackHandle.Info;
                // If the requested number is the handle's own current number, it counts as free,
                // so renumbering a playback to itself needs no server query.
                if (info != null && info.PlaybackInfo != null && info.PlaybackInfo.UserNumber == userNumber)
                {
                    return true;
                }
            }

            // Server check
            if (TitanCueLibrary == null)
            {
                // With no cue library client (no connected session), every number is reported as
                // taken.
                return false;
            }
            else
            {
                return TitanCueLibrary.DoesUserNumberExist(userNumber) == false;
            }
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            // Server check
            return TitanCueLibrary.GetNextFreeUserNumber(start, true);
        }

        public bool CanSetUserNumber
        {
            // Always true, with no dependence on connection or handle.
            get
            {
                //cues are always available.
                return true;
            }
        }

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            PlaybackHandle playbackHandle = handle as PlaybackHandle;

            // The change is skipped without any error when the number already exists. That
            // includes the handle's own current number, because this check, unlike
            // IsUserNumberFree, does not make an exception for it.
            if (playbackHandle != null && TitanCueLibrary.DoesUserNumberExist(userNumber) == false)
            {
                TitanCueLibrary.SetUserNumber(token, playbackHandle.PlaybackId, userNumber);
            }
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            // Only the id-to-number dictionary is sent to the server. The handles argument is not
            // used, so the dictionary must already hold every change.
            TitanCueLibrary.SetUserNumbers(token, idToUserNumber);
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            Dictionary<int, AcwUserNumber> map = new Dictionary<int, AcwUserNumber>();

            // Entries are keyed by playback id from the cached info. Handles without info are left
            // out, and two handles with the same id leave only the last one seen.
            foreach (PlaybackStateInfo info in handles.Select(h => (PlaybackStateInfo)GetInfo(h)))
            {
                if (info != null && info.PlaybackInfo != null)
                {
                    map[info.PlaybackInfo.Id] = info.PlaybackInfo.UserNumber;
                }
            }

            return map;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            // Handles are reduced to playback ids before the library call; the selection is lazy
            // and is enumerated by the library. The ids to ignore are collected into a set so
            // lookups are constant time. The start number is passed by reference, so the caller
            // receives the library's updated value.
            IEnumerable<int> titanIds = handles.Select(h => ((PlaybackHandle)h).PlaybackId);
            HashSet<int> ignoring = new HashSet<int>(handlesToIgnore.Select(h => ((PlaybackHandle)h).PlaybackId));

            return TitanCueLibrary.GetSequentialUserNumberMapping(titanIds, ignoring, ref start, first);
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // A new list is built so callers get a snapshot that later changes to the handle map
            // do not affect.
            List<Handle> result = new List<Handle>();

            //Don't cast to concurrent dictionary as we only want ot iterate over the values, if the base class changes this will need updating, but will keep backward compatibility.
            foreach (PlaybackHandle ph in titanIdToHandleMap.AllHandles)
            {
                // `|` binds tighter than `&&`, so the group test and includeUnassignedHandles are
                // OR-ed first and the type test is applied to the result. A handle is kept when
                // its own type is handleType or derives from it.
                if (handleType.IsAssignableFrom(ph.GetType()) && ph.Group != "Unassigned" | includeUnassignedHandles)
                {
                    result.Add(ph);
                }
            }

            return result;
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            // An id of zero from the server means no playback has that user number, so null is
            // returned.
            int titanId = TitanCueLibrary.GetTitanIdFromUserNumber(userNumber);
            if (titanId != 0)
            {
                return GetPlaybackHandle(titanId, true, true);
            }
            else
            {
                return null;
            }
        }

        public Handle GetHandleFromId(int id)
        {
            // Unlike GetHandleFromUserNumber, the id is passed straight on without a zero check.
            return GetPlaybackHandle(id, true, true);
        }

        /// <summary>
        /// Quick assigns a list of playbacks. Titan Ids defines the collection (as we always send back all playbacks at the button) and unassigned is passed on to the quick assignment.
        /// </summary>
        /// <param name="titanIds"></param>
        /// <param name="unassigned"></param>
        /// <returns></returns>
        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            List<Handle> returnHandles = new List<Handle>();

            // A null or empty id list returns an empty list, and the handle controller is not
            // called.
            if (titanIds == null || !titanIds.Any())
            {
                return returnHandles;
            }

            foreach (int id in titanIds)
            {
                // The third argument is false here, while the lookups by id and by user number
                // pass true. Ids with no handle are dropped from the result.
                PlaybackHandle handle = GetPlaybackHandle(id, true, false);
                // Get the handle, must query info or will query too often, we don't actually care about the info here though
                if (handle != null)
                {
                    returnHandles.Add(handle);
                }
            }

            // Quick assign
            if (returnHandles.Any())
            {
                // Handles are sorted by user number before quick assignment, so slots are filled
                // in user-number order. The sorted list is also what the caller receives.
                returnHandles = returnHandles.OrderBy(x => x.UserNumber).ToList();
                handleController.QuickAssign(returnHandles, unassigned);
            }

            return returnHandles;
        }

        #endregion

        #endregion

        #region Titan Functionality

        /// <summary>
        /// Gets or sets the session.
        /// </summary>
        /// <value>The session.</value>
        public ITitanSession Session
        {
            get { return session; }
            set
            {
                // Handlers are removed from the old session before the new one is stored.
                // Assigning the same session again therefore leaves exactly one subscription, not
                // two.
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

                // The new session, including null, is passed on to every child controller that
                // implements ITitanController, so children follow this controller's connection.
                foreach (Controller controller in childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        #region TitanInterfaces

        #region Playback Events

        protected TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> PlaybackEventsClient
        {
            get
            {
                return titanPlaybackEventsClient;
            }
            set
            {
                // The equality check stops the same adaptor from being hooked twice. Replacing the
                // adaptor moves the three callback handlers from the old adaptor to the new one,
                // and setting null removes them.
                if (titanPlaybackEventsClient != value)
                {
                    if (titanPlaybackEventsClient != null)
                    {
                        titanPlaybackEventsClient.CallbackEvents.FirePlaybackCueMacros -= OnFirePlaybackCueMacros;
                        titanPlaybackEventsClient.CallbackEvents.PlaybackChanged -= OnPlaybackChanged;
                        titanPlaybackEventsClient.CallbackEvents.PlaybackPaletteUpdated -= OnPlaybackPaletteUpdated;
                    }

                    titanPlaybackEventsClient = value;

                    if (titanPlaybackEventsClient != null)
                    {
                        titanPlaybackEventsClient.CallbackEvents.FirePlaybackCueMacros += OnFirePlaybackCueMacros;
                        titanPlaybackEventsClient.CallbackEvents.PlaybackChanged += OnPlaybackChanged;
                        titanPlaybackEventsClient.CallbackEvents.PlaybackPaletteUpdated += OnPlaybackPaletteUpdated;
                    }
                }
            }
        }
        public virtual IPlaybackEvents TitanPlaybackEvents
        {
            get
            {
                // Null is returned while no events adaptor is set, for example before connection
                // or after a disconnect.
                if (PlaybackEventsClient != null)
                {
                    return PlaybackEventsClient.Client;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion
        
        #region Master Events

        protected TitanClientAdaptor<IMasterEvents, INotifyMasterEventsEvents> MasterEventsClient
        {
            get
            {
                return titanMasterEventsClient;
            }
            set
            {
                // The same swap pattern as PlaybackEventsClient, applied to the A/B mode change
                // callback only.
                if (titanMasterEventsClient != value)
                {
                    if (titanMasterEventsClient != null)
                    {
                        titanMasterEventsClient.CallbackEvents.MasterABModeChange -= new EventHandler<MasterABModeChangeEventArgs>(this.MasterCallbackEvent_MasterABModeChange);
                    }

                    titanMasterEventsClient = value;

                    if (titanMasterEventsClient != null)
                    {
                        titanMasterEventsClient.CallbackEvents.MasterABModeChange += new EventHandler<MasterABModeChangeEventArgs>(this.MasterCallbackEvent_MasterABModeChange);
                    }
                }
            }
        }
        public virtual IMasterEvents TitanMasterEvents
        {
            get
            {
                if (MasterEventsClient != null)
                {
                    return MasterEventsClient.Client;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        #region CueLibrary
        public virtual ICueLibrary TitanCueLibrary
        {
            get
            {
                // Returns null until OnSessionConnected has stored a client and again after
                // OnSessionDisconnected clears it. IsUserNumberFree and CueLibraryConnected both
                // rely on this null.
                if (titanCueLibraryClient != null)
                {
                    return titanCueLibraryClient.Client;
                }

                return null;
            }
        }

        #endregion

        #region LivePlayback
        protected virtual ILivePlayback LivePlayback
        {
            get
            {
                if (titanLivePlaybackClient != null)
                {
                    return titanLivePlaybackClient.Client;
                }

                return null;
            }
        }
        #endregion

        #region CurveLibrary

        public virtual ICurveLibrary CurveLibrary
        {
            get
            {
                if (titanCurveLibraryClient != null)
                {
                    return titanCurveLibraryClient.Client;
                }

                return null;
            }
        }

        #endregion

        #endregion

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The plain library clients are fetched first, so the event setup below can use a cue
            // library that is already in place.
            titanCueLibraryClient = this.Session.GetClient<ICueLibrary>();
            titanLivePlaybackClient = this.Session.GetClient<ILivePlayback>();
            titanCurveLibraryClient = this.Session.GetClient<ICurveLibrary>();

            // The first delegate sets up subscriptions for this client id and the second removes
            // them all. Programmer commit events are always subscribed. The two live playback
            // events are subscribed only when TrackLivePlaybacks is set, and the level change
            // subscription passes true as its last flag only when this session's role is Master.
            PlaybackEventsClient = this.Session.GetClient<IPlaybackEvents, INotifyPlaybackEventsEvents>(c =>
                {
                    c.Subscribe(PlaybackEvents.ProgrammerTransactionCommit, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);

                    if (TrackLivePlaybacks)
                    {
                        c.Subscribe(PlaybackEvents.LivePlaybackLevelChange, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, this.Session.Role == AcwShowSectionRoles.Master);
                        c.Subscribe(PlaybackEvents.LivePlaybackStateValueChange, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                    }
                },
                c => c.UnSubscribeAll(this.Session.ClientId.ClientId));
            
            // The event frequency is set before subscribing to master level changes. Assigning
            // through the property setter also hooks the A/B mode change handler.
            MasterEventsClient = this.Session.GetClient<IMasterEvents, INotifyMasterEventsEvents>(c =>
                {
                    c.EventFrequency = 4;
                    c.Subscribe(MasterEvents.MasterLevelChanged, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                },
                c => c.UnSubscribeAll(this.Session.ClientId.ClientId));
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Clearing through the property setter unhooks the playback callback handlers. Nulling
            // the library fields makes TitanCueLibrary, LivePlayback and CurveLibrary return null
            // from then on.
            PlaybackEventsClient = null;
            titanCueLibraryClient = null;
            titanLivePlaybackClient = null;
            titanCurveLibraryClient = null;
        }

        public bool CueLibraryConnected
        {
            get
            {
                // True exactly when a cue library client is held, which is the case between a
                // session's Connected and Disconnected events.
                return TitanCueLibrary != null;
            }
        }

        #endregion
    }
}
