/*
 * Tracks the set lists held by a Titan service, keeping one SetListHandle per set-list id in a
 * handle map and a cached state-info item per id. When the session connects, a set-list client
 * adaptor is fetched and registered for notifications. Its update events refresh info, claim
 * handles for added set lists, or release handles and drop info for removed ones. Assigning
 * Handles builds the map and registers this controller as the action provider for SetListHandle,
 * so it must be set before any handle is claimed. Renaming and halo changes go to the service,
 * while copy, move, link, notes, icons and user numbers are refused or ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.SetLists
{
    public class SetListInfoController : InfoController<int>, ITitanController, IHandleFunctionProvider
    {
        public SetListInfoController()
            : base(true)
        {
        }

        /// <summary>
        /// Clears base state and then empties the handle map, keeping the map and its handle
        /// controller; the map is null until Handles is set, so this needs Handles assigned first.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            HandleMap.Clear();
        }

        //=====================================================================
        #region Synchronisation and Establishment

        public override void InitialiseShow()
        {
            base.InitialiseShow();
            // Runs after the base initialisation. Only ids missing from the map are claimed, so
            // repeated calls do not claim the same id twice.
            SyncroniseHandles();
        }

        private void SyncroniseHandles()
        {
            // With no connected client SetList is null and nothing is claimed.
            if (SetList != null)
            {
                IList<int> setLists = SetList.GetSetListIds();
                foreach (int setListId in setLists)
                {
                    // For example, if the service reports ids 1, 2 and 3 and the map already holds
                    // 2, only 1 and 3 reach ClaimHandle.
                    if (!HandleMap.ContainsKey(setListId))
                    {
                        ClaimHandle(setListId);
                    }
                }
            }
        }

        #endregion

        //=====================================================================
        #region Handles

        private HandleController handleController;
        /// <summary>
        /// Stays null until the Handles setter creates it.
        /// </summary>
        private TitanToHandleMap<SetListHandle> handleMap = null;
        public HandleController Handles
        {
            get
            {
                return handleController;
            }

            set
            {
                // Assigning the same controller again keeps the current map and skips a second
                // registration.
                if (handleController != value)
                {
                    handleController = value;
                    // Goes through the HandleMap setter, which disposes the previous map before
                    // replacing it.
                    HandleMap = new TitanToHandleMap<SetListHandle>(handleController);

                    handleController.RegisterHandleActionsController(typeof(SetListHandle), this);
                }
            }
        }

        private TitanToHandleMap<SetListHandle> HandleMap
        {
            get { return handleMap; }
            set { if (handleMap != null) handleMap.Dispose(); handleMap = value; }
        }

        /// <summary>
        /// Returns the mapped handle if there is one, otherwise claims a new one when the id is
        /// valid. For an invalid id such as -1, or with no client, TryGetValue leaves handle null
        /// and null is returned. Locking on the map serialises lookup and claim among callers of
        /// this method.
        /// </summary>
        public SetListHandle GetHandle(int setListId)
        {
            lock (HandleMap)
            {
                SetListHandle handle;
                if (!HandleMap.TryGetValue(setListId, out handle))
                {
                    if (IsSetListIdValid(setListId))
                    {
                        handle = ClaimHandle(setListId);
                    }
                }

                return handle;
            }
        }

        private bool IsSetListIdValid(int setListId)
        {
            // Negative ids are rejected before any service call, and a missing client counts as
            // invalid.
            return (setListId >= 0 && SetList != null && SetList.SetListExists(setListId));
        }

        /// <summary>
        /// Does not check the map itself; callers check for an existing handle first.
        /// </summary>
        private SetListHandle ClaimHandle(int setListId)
        {
            SetListHandle handle = new SetListHandle(setListId);
            Handles.ClaimUnassignedHandle(handle);
            return handle;
        }

        #endregion

        //=====================================================================
        #region Information
        protected override StateInfo CreateInfoItem()
        {
            // Makes the base create a SetListStateInfo for each id, which the casts in this class
            // depend on.
            return new SetListStateInfo();
        }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            if (SetList != null)
            {
                // Fetches the current set list from the service, stores it on the cached info and
                // raises OnUpdated. A communication failure is logged as a warning and leaves the
                // cached info unchanged.
                try
                {
                    SetListStateInfo setListInfo = info as SetListStateInfo;
                    AcwSetListInformation newInfo = SetList.GetSetList(id);
                    setListInfo.SetListInfo = newInfo;
                    setListInfo.OnUpdated();
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Warning);
                }
            }
        }

        public StateInfo GetInfo(Handle handle)
        {
            // Maps the handle to its set-list id and reads the base info cache for that id.
            return GetInfoItem((handle as SetListHandle).SetListId);
        }

        protected SetListStateInfo GetSetListInfo(Handle handle)
        {
            return GetInfo(handle) as SetListStateInfo;
        }
        
        /// <summary>
        /// Info clients are not tracked; registration and deregistration do nothing.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
        }
        #endregion

        //=====================================================================
        #region Actions

        public string GetDescription(Handle handle, bool shortDescription)
        {
            // Falls back to "Set List" when there is no cached info, no cached set list, or an
            // empty name.
            SetListStateInfo info = GetInfo(handle) as SetListStateInfo;
            if (info != null && info.SetListInfo != null)
            {
                if (!string.IsNullOrEmpty(info.SetListInfo.Name))
                {
                    return info.SetListInfo.Name;
                }
                else
                {
                    return string.Format("Set List");
                }
            }

            return "Set List";
        }

        public void Delete(AcwTransactionToken token, Handle handle)
        {
            // The service delete uses a fresh token from the session, while the handle is released
            // with the token the caller passed.
            SetListHandle h = handle as SetListHandle;
            if (h != null)
            {
                if (SetList != null)
                {
                    SetList.DeleteSetList(Session.CreateToken(), h.SetListId);
                }
            }

            Handles.ReleaseHandle(token, h);
        }

        public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
        {
            // Copy, Move and Link are not supported for set lists and always throw.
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

        public bool IsAllowedGroup(Weltezo.Titan.Controllers.Handles.Handle handle, string group)
        {
            // Set-list handles are not allowed into any group.
            return false;
        }

        /// <summary>
        /// Notes are not stored, so setting them does nothing and reading them returns an empty
        /// string.
        /// </summary>
        public void SetNotes(Weltezo.Acw.Titan.AcwTransactionToken token, Weltezo.Titan.Controllers.Handles.Handle handle, string newNotes)
        {
        }

        public string GetNotes(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            return string.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            // Renames the set list on the service. The cached info is not changed here.
            SetListHandle h = handle as SetListHandle;
            if (h != null)
            {
                if (SetList != null)
                {
                    SetList.SetSetListName(token, h.SetListId, newLegend);
                }
            }
        }

        public string GetLegend(Handle handle)
        {
            // Returns the cached name as it is, or an empty string when there is no cached info or
            // set list.
            SetListStateInfo info = GetSetListInfo(handle);

            if (info != null && info.SetListInfo != null)
            {
                return info.SetListInfo.Name;
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Icons are not stored for set lists.
        /// </summary>
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
        }

        public int GetIconId(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            // Returns 0 unless the cached info is a TrackStateInfo carrying track info.
            TrackStateInfo info = GetInfo(handle) as TrackStateInfo;
            if (info != null && info.TrackInfo != null)
            {
                return info.Icon;
            }

            return 0;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            // Sends the new halo to the service, leaving the cached info as it is.
            SetListHandle h = handle as SetListHandle;
            if (h != null)
            {
                if (SetList != null)
                {
                    SetList.SetSetListHalo(token, h.SetListId, newHalo);
                }
            }
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            SetListStateInfo info = GetSetListInfo(handle);

            if (info != null && info.SetListInfo != null)
            {
                // The stored halo and AcwColour.Empty are handed to the view, which decides the
                // colour to display.
                return haloView.GetDisplayHalo(info.SetListInfo.Halo, AcwColour.Empty);
            }

            return AcwColour.Empty;
        }

        public AcwUserNumber GetUserNumber(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            // User numbers are not supported. This getter returns -1 cast to AcwUserNumber, the
            // setters do nothing, and the mapping methods return null.
            return (AcwUserNumber)(-1);
        }

        public bool IsUserNumberFree(Weltezo.Titan.Controllers.Handles.Handle handle, Weltezo.Acw.Titan.AcwUserNumber userNumber)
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

        public void SetUserNumber(Weltezo.Acw.Titan.AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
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
            // Skips handles whose group name is "Unassigned" unless includeUnassignedHandles is
            // true. The handleType argument is not used, and the filter runs lazily when the
            // result is enumerated.
            return from h in HandleMap.AllHandles where includeUnassignedHandles || h.GroupName != "Unassigned" select (Handle)h;
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            // Set lists have no user numbers to look up, so this always throws.
            throw new NotSupportedException();
        }

        public Handle GetHandleFromId(int setListId)
        {
            // Same as GetHandle, so it may claim a new handle for a valid id.
            return GetHandle(setListId);
        }
        #endregion

        //=====================================================================
        #region Titan Proxy
        ITitanSession session;
        public ITitanSession Session 
        {
            get { return session; }
            set
            {
                // Detaches from the old session's events before attaching to the new one, so a
                // replaced session no longer drives this controller. Setting the same session
                // again unsubscribes and resubscribes, leaving one subscription of each.
                if (session != null)
                {
                    session.Connected -= new EventHandler(OnSessionConnected);
                    session.Disconnected -= new EventHandler(OnSessionDisconnected);
                }

                session = value;

                if (session != null)
                {
                    session.Connected += new EventHandler(OnSessionConnected);
                    session.Disconnected += new EventHandler(OnSessionDisconnected);
                }

                // Passes the same session to every child controller that implements
                // ITitanController.
                foreach (Controller controller in this.childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        private TitanClientAdaptor<Weltezo.Acw.Titan.ISetList, Weltezo.Acw.Titan.Clients.ISetListStatusEvents> titanSetListClient;
        protected TitanClientAdaptor<Weltezo.Acw.Titan.ISetList, Weltezo.Acw.Titan.Clients.ISetListStatusEvents> SetListClient
        {
            get { return titanSetListClient; }
            set
            {
                // Unsubscribes from the old adaptor's update event before subscribing to the new
                // one; assigning the current adaptor again does nothing.
                if (titanSetListClient != value)
                {
                    if (titanSetListClient != null)
                    {
                        titanSetListClient.CallbackEvents.SetListUpdated -= new EventHandler<SetListUpdatedEventArgs>(OnSetListUpdated);
                    }

                    titanSetListClient = value;

                    if (titanSetListClient != null)
                    {
                        titanSetListClient.CallbackEvents.SetListUpdated += new EventHandler<SetListUpdatedEventArgs>(OnSetListUpdated);
                    }
                }
            }
        }

        public virtual ISetList SetList
        {
            // Null whenever there is no adaptor, before connection or after disconnection, so
            // callers test for null.
            get { return (SetListClient != null) ? SetListClient.Client : null; }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // Registers and unregisters notifications under the session's client id followed by
            // XmlNodeName, so both calls use the same key.
            SetListClient = Session.GetClient<ISetList, ISetListStatusEvents>(
                    c => c.RegisterSetListNotification(Session.ClientId + XmlNodeName),
                    c => c.UnRegisterSetListNotification(Session.ClientId + XmlNodeName));
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Clearing the adaptor through the setter also unsubscribes from its update event.
            SetListClient = null;
        }

        public void OnSetListUpdated(object sender, EventArgs e)
        {
            // Any exception raised while handling the event is logged as an error and not
            // rethrown.
            try
            {
                SetListUpdatedEventArgs s = e as SetListUpdatedEventArgs;
                if (s != null)
                {
                    switch (s.ChangeType)
                    {
                        case SetListTrackChangeType.TrackModified:
                            {
                                // A modified track only refreshes the cached info for that set
                                // list.
                                UpdateInfoItemAsync(s.SetListId);
                            }
                            break;

                        case SetListTrackChangeType.Added:
                            {
                                UpdateInfoItemAsync(s.SetListId);
                                // Called for its side effect of claiming a handle; a handle is
                                // claimed only if the id is not yet mapped and the service
                                // confirms that it exists.
                                GetHandleFromId(s.SetListId);
                            }
                            break;

                        case SetListTrackChangeType.Removed:
                            {
                                // If the id is no longer mapped and the service no longer reports
                                // it, GetHandle yields null and that null is what gets released.
                                // The token passed is null.
                                handleController.ReleaseHandle(null, GetHandle(s.SetListId));
                                RemoveInfoItem(s.SetListId);
                            }
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
        }

        #endregion

        //=====================================================================
        #region Xml Node

        public override void RegisterInterfaces()
        {
        }

        protected override void RefreshProperties()
        {
        }

        public override string XmlNodeName
        {
            // Also forms part of the notification registration key built in OnSessionConnected.
            get { return "setListInfoController"; }
        }
        #endregion

        //=====================================================================
        #region Load/Save
        internal SetListStateInfo GetSetListInfo(int setListId)
        {
            return GetInfoItem(setListId) as SetListStateInfo;
        }

        internal SetListStateInfo GetSetListInfo(SetListHandle setListHandle)
        {
            // Looks the info up by the handle's TitanId.
            return GetSetListInfo(setListHandle.TitanId);
        }

        internal int GetSetListCount()
        {
            // Counts cached info items, not handles or the set lists on the service.
            return infoMap.Count;
        }


        /// <summary>
        /// Handles are synchronised through InitialiseShow and update events instead, so this does
        /// nothing.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
        }

        public Weltezo.Titan.Controllers.Handles.Handle MutateHandle(Weltezo.Acw.Titan.AcwTransactionToken token, Weltezo.Titan.Controllers.Handles.Handle sourceHandle, Type targetType)
        {
            // Set-list handles cannot be changed into another handle type.
            throw new NotSupportedException();
        }
        #endregion
    }
}
