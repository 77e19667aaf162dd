using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.SetLists
{
    public partial class TrackInfoController : InfoController<int>, ITitanController, IHandleFunctionProvider
    {
        /// <summary>
        /// Fires when a track is about to be deleted.
        /// Argument is the track that is being deleted.
        /// </summary>
        public event EventHandler<int> OnTrackDeleting;

        private HandleController handleController;
        private TitanToHandleMap<TrackHandle> handleMap;
        private ITitanSession session;
        private TitanClientAdaptor<ISetList, ISetListStatusEvents> titanSetListClient;

        public TrackInfoController()
            : base(true)
        {
        }

        /// <summary>
        /// Clears the cached track info and also the track-to-handle links. After a reset,
        /// GetHandle looks tracks up again and claims fresh handles.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            HandleMap.Clear();
        }

        /// <summary>
        /// Assigning a different controller replaces the handle map, whose setter disposes the old
        /// map. It also registers this class as the provider for TrackHandle. Assigning the same
        /// instance does nothing, so registration happens once per controller. The value is
        /// dereferenced, so it must not be null.
        /// </summary>
        public HandleController Handles
        {
            get => handleController;
            set
            {
                if (handleController != value)
                {
                    handleController = value;
                    HandleMap = new TitanToHandleMap<TrackHandle>(handleController);
                    handleController.RegisterHandleActionsController(typeof(TrackHandle), this);
                }
            }
        }

        /// <summary>
        /// The previous map is disposed whenever a new one is assigned. The null-conditional covers
        /// the first assignment.
        /// </summary>
        private TitanToHandleMap<TrackHandle> HandleMap 
        { 
            get => handleMap; 
            set
            {
                handleMap?.Dispose();
                handleMap = value;
            }
        }

        public TrackHandle GetHandle(int trackId)
        {
            lock (HandleMap)
            {
                if(!HandleMap.TryGetValue(trackId, out TrackHandle handle))
                {
                    // Validate id
                    if (IsTrackIdValid(trackId))
                    {
                        // This track was not found in the handle map, however it's a valid track.. lets create a handle for the track
                        handle = new TrackHandle(trackId);

                        // Now add the newly created Handle to the first unassigned auto generated Handle
                        Handles.ClaimUnassignedHandle(handle);
                    }
                }

                return handle;
            }
        }

        /// <summary>
        /// Negative ids are rejected without a round trip to the server, and so is any id while
        /// SetList is not connected.
        /// </summary>
        private bool IsTrackIdValid(int trackId)
        {
            // Check if the track actually exists in Titan.
            return trackId >= 0 && SetList != null && SetList.TrackExists(trackId);
        }

        protected override StateInfo CreateInfoItem()
        {
            return new TrackStateInfo();
        }

        /// <summary>
        /// Refreshes one track's info from the server and does nothing while disconnected. A
        /// CommunicationException is logged as a warning and OnUpdated is not raised, so listeners
        /// keep the previous values.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            if (SetList != null)
            {
                try
                {
                    TrackStateInfo trackInfo = info as TrackStateInfo;
                    AcwTrackInformation track = SetList.GetTrack(id);
                    trackInfo.TrackInfo = track;

                    // The page is saved in the basic track information
                    HandleGroup playbackGroup = Handles.Group("Playbacks");
                    // Track pages are 1-based and handle pages are 0-based, so a track on page 3
                    // reads handle page index 2.
                    trackInfo.Page = playbackGroup.GetHandlePage(track.Page - 1);

                    trackInfo.OnUpdated();
                }
                catch (CommunicationException e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Warning);
                }
            }
        }

        public TrackStateInfo GetTrack(int trackId)
        {
            return GetInfoItem(trackId) as TrackStateInfo;
        }

        #region IHandleActions Members

        /// <summary>
        /// Return the latest info about the widget given by the handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public StateInfo GetInfo(Handle handle)
        {
            // Casts directly, so a handle that is not a TrackHandle throws InvalidCastException.
            // RegisterInfoClient, by contrast, ignores other handle types.
            return GetInfoItem(((TrackHandle)handle).TrackId);
        }

        public void RegisterInfoClient(object client, Handle handle)
        {
            // Handles of other types are ignored rather than rejected.
            if (handle is TrackHandle)
            {
                TrackHandle myHandle = (TrackHandle)handle;
                RegisterInfoClient(client, myHandle.TrackId);
            }
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            if (handle is TrackHandle)
            {
                TrackHandle myHandle = (TrackHandle)handle;
                DeRegisterInfoClient(client, myHandle.TrackId);
            }
        }

        /// <summary>
        /// Returns a description of the widget given by the handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            // Order of preference is the track name, then the legend of its Playbacks page, then
            // "Track n" with the page number, then plain "Track" when no info is loaded. For
            // example, an unnamed track on an unnamed page 4 gives "Track 4".
            TrackStateInfo info = GetInfo(handle) as TrackStateInfo;

            string legend = GetLegend(handle);
            if (!string.IsNullOrEmpty(legend))
            {
                return legend;
            }

            if (info != null && info.TrackInfo != null)
            {

                int filledPageNumber = info.TrackInfo.Page;
                // The track page is 1-based here too, hence the -1 for the page index.
                string pageName = Handles.Group("Playbacks").GetPageName(filledPageNumber -1, HandleGroup.PageNameFormat.LegendOnly);

                if (!string.IsNullOrEmpty(pageName))
                {
                    return pageName;
                }
                else
                {
                    return string.Format("Track {0}", info.TrackInfo.Page);
                }

            }
            
            return "Track";
        }

        /// <summary>
        /// Deletes one or more widgets.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handles"></param>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            // OnTrackDeleting is raised before DeleteTrack, so listeners still see the track. Each
            // handle in the list is released with the same token after its track is deleted.
            foreach (Handle currHandle in handles)
            {
                TrackHandle trackHandle = currHandle as TrackHandle;

                if (trackHandle != null && SetList != null)
                {
                    OnTrackDeleting?.Invoke(this, trackHandle.TrackId);

                    SetList.DeleteTrack(token, trackHandle.TrackId);
                }

                // Delete the handle we have used.
                Handles.ReleaseHandle(token, trackHandle);
            }
        }

        /// <summary>
        /// Tracks are never allowed in any handle group.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return false;
        }

        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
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

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Update the notes assigned to given widget.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        /// <param name="newNotes"></param>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        /// <summary>
        /// Return the notes assigned to given widget.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        /// <summary>
        /// Update the legend assigned to given widget.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        /// <param name="newLegend"></param>
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            TrackHandle trackHandle = handle as TrackHandle;

            // The legend is the track name on the server, and this method does not touch the
            // cached info. Nothing is sent when disconnected or for other handle types.
            if (trackHandle != null && SetList != null)
            {
                SetList.UpdateTrackName(token, trackHandle.TrackId, newLegend);
            }
        }

        /// <summary>
        /// Return the legend assigned to given widget.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public string GetLegend(Handle handle)
        {
            TrackStateInfo info = GetInfo(handle) as TrackStateInfo;

            if (info != null && info.TrackInfo !=null)
            {
                return info.TrackInfo.TrackName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Set the iconId assigned to given widget.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        /// <param name="iconId"></param>
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
        }

        /// <summary>
        /// Return the iconId assigned to the widget.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public int GetIconId(Handle handle)
        {
            // The icon is reported only once track info has loaded, and 0 otherwise.
            TrackStateInfo info = GetInfo(handle) as TrackStateInfo;

            if (info != null && info.TrackInfo != null)
            {
                return info.Icon;
            }

            return 0;
        }

        /// <summary>
        /// Sets the Halo assigned to the widget.
        /// </summary>
        /// <param name="newHalo"></param>
        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            TrackHandle trackHandle = handle as TrackHandle;

            if (trackHandle != null && SetList != null)
            {
                SetList.UpdateTrackHalo(token, trackHandle.TrackId, newHalo);
            }
        }

        /// <summary>
        /// Returns the Halo assigned to the widget.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            TrackStateInfo info = GetInfo(handle) as TrackStateInfo;

            if (info != null && info.TrackInfo != null)
            {
                // AcwColour.Empty is both the fallback passed to the halo view and the result when
                // no track info is loaded.
                return haloView.GetDisplayHalo(info.TrackInfo.Halo, AcwColour.Empty);
            }

            return AcwColour.Empty;
        }

        /// <summary>
        /// Tracks have no user numbers: this returns -1, CanSetUserNumber is false and the user
        /// number setters do nothing.
        /// </summary>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            return (AcwUserNumber)(-1);
        }

        /// <summary>
        /// Returns true if the specified user number is free for use for this widget.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="userNumber"></param>
        /// <returns></returns>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        /// <summary>
        /// Returns the next free user number for tracks after start
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return AcwUserNumber.Empty;
        }

        public bool CanSetUserNumber
        {
            get { return false; }
        }

        /// <summary>
        /// Sets the user number of the supplied widget
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        /// <param name="userNumber"></param>
        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
        }

        /// <summary>
        /// Sets the user number of the supplied widgets
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handles"></param>
        /// <param name="idToUserNumber"></param>
        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles,
            Dictionary<int, AcwUserNumber> idToUserNumber)
        {
        }

        /// <summary>
        /// Return the user number mapping for the specified handles
        /// </summary>
        /// <param name="handles"></param>
        /// <returns></returns>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }

        /// <summary>
        /// Return the user number mapping for the specified handles
        /// Format : Key = Titan Id, Value = UserNumber
        /// </summary>
        /// <param name="handles">List of handles to get sequential userNumber</param>
        /// <param name="handlesToIgnore">List of handles to ignore for suppied handles</param>
        /// <param name="start"> Reference parameter on startof sequence of numbers</param>
        /// <param name="first">flag to test if between</param>
        /// <returns></returns>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, 
            ref AcwUserNumber start, bool first)
        {
            return null;
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return HandleMap.AllHandles.Where(h => includeUnassignedHandles || h.GroupName != "Unassigned").Cast<Handle>();
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            throw new NotSupportedException();
        }

        public Handle GetHandleFromId(int trackId)
        {
            return GetHandle(trackId);
        }

        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handle>();
        }

        public ITitanSession Session
        {
            get { return session; }
            set
            {
                // The old session's handlers are removed before the new session is stored, so this
                // controller never reacts to two sessions. Child controllers receive the same
                // value, including null.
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

                // Update children controller sessions
                foreach (Controller controller in childControllers)
                {
                    if(controller is ITitanController titanController)
                        titanController.Session = value;
                }
            }
        }

        protected TitanClientAdaptor<ISetList, ISetListStatusEvents> SetListClient 
        { 
            get => titanSetListClient; 
            set
            {
                // Moves the TrackUpdated subscription from the old client to the new one.
                // Reassigning the same client does nothing, which keeps the handler from being
                // subscribed twice.
                if(titanSetListClient != value)
                {
                    if (titanSetListClient != null)
                    {
                        titanSetListClient.CallbackEvents.TrackUpdated -= OnTrackUpdated;
                    }
                    titanSetListClient = value;
                    if (titanSetListClient != null)
                    {
                        titanSetListClient.CallbackEvents.TrackUpdated += OnTrackUpdated;
                    }
                }
            } 
        }

        public virtual ISetList SetList
        {
            get { return SetListClient?.Client; }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The registration key is the client id followed by XmlNodeName
            // ("trackInfoController"). The register and unregister actions must build the same
            // string.
            SetListClient = Session.GetClient<ISetList, ISetListStatusEvents>(
                c => c.RegisterSetListNotification(Session.ClientId.ToString() + XmlNodeName), 
                c => c.UnRegisterSetListNotification(Session.ClientId.ToString() + XmlNodeName));
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // With no client, SetList returns null. Deletes, legend and halo updates, and info
            // refreshes are then skipped until the next connect.
            SetListClient = null;
        }

        /// <summary>
        /// Moved and Updated both refresh the cached info, while Deleted only drops it and leaves
        /// any handle in the map. Exceptions are logged and not rethrown because this runs from the
        /// server callback.
        /// </summary>
        public void OnTrackUpdated(object sender, EventArgs e)
        {
            try
            {
                TrackUpdatedEventArgs args = e as TrackUpdatedEventArgs;

                if (args != null)
                {
                    switch (args.ChangeType)
                    {
                        case SetListTrackChangeType.Moved:
                            UpdateInfoItemAsync(args.TrackId);
                            break;
                        // GetHandleFromId creates and claims a handle for a track that has none
                        // yet. The returned handle itself is not used.
                        case SetListTrackChangeType.Updated:
                            // Update the info to reflect the change
                            UpdateInfoItemAsync(args.TrackId);
                            // Refresh the handle in case there is a new handle being available.
                            var handle = GetHandleFromId(args.TrackId);
                            break;
                        case SetListTrackChangeType.Deleted:
                            RemoveInfoItem(args.TrackId);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);

            }
        }
        #endregion

        #region IController Members

        /// <summary>
        /// Registers all interfaces being implemented to the implementation controller by calls to RegisterInterface
        /// </summary>
        public override void RegisterInterfaces()
        {
        }

        protected override void RefreshProperties()
        {

        }

        #endregion

        #region INamedXmlNode Members

        /// <summary>
        /// This name is also the suffix of the set-list notification key, so renaming it changes
        /// the registration on the server.
        /// </summary>
        public override string XmlNodeName
        {
            get { return "trackInfoController"; }
        }

        #endregion

        public void SynchroniseHandlesWithTitan(Type handleType)
        {

        }
    }
}
