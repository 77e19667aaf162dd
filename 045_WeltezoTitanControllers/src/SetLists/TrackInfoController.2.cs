/*
 * Keeps cached per-track state for a set list held on a remote Titan session, and answers handle
 * requests for those tracks. When the session connects, a set-list client is obtained, and its
 * TrackUpdated callbacks refresh, create or remove cached TrackStateInfo items; on disconnect the
 * client is dropped. Handle-facing getters read name, halo and icon from the cached info, while
 * rename, halo and delete requests are forwarded to the set list under the caller's transaction
 * token. Track handles are looked up in a map built from the HandleController and created on
 * demand, so Handles must be assigned before Reset or any handle lookup runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.SetLists
{
    public class TrackInfoController : InfoController<int>, ITitanController, IHandleFunctionProvider
    {
        /// <summary>
        /// Null until the Handles setter builds it; replacing it through HandleMap disposes the
        /// previous map.
        /// </summary>
        private TitanToHandleMap<TrackHandle> handleMap = null;

        private HandleController handleController = null;

        public TrackInfoController() : base(true)
        { }

        /// <summary>
        /// Clears the base info items first, then the handle map; HandleMap is only created by the
        /// Handles setter.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.HandleMap.Clear();
        }
                

        #region ITitanController Members

        private ITitanSession session = null;

        public ITitanSession Session
        {
            get { return this.session; }

            // Unsubscribes from the old session before swapping, so no handlers stay attached to
            // it. There is no equality check, so reassigning the same session removes and re-adds
            // the handlers, leaving one subscription. The new value, including null, is then
            // pushed to every child controller that is an ITitanController.
            set
            {
                if (null != this.session)
                {
                    this.session.Connected -= new System.EventHandler(OnSessionConnected);
                    this.session.Disconnected -= new System.EventHandler(OnSessionDisconnected);
                }

                this.session = value;

                if (null != this.session)
                {
                    this.session.Connected += new System.EventHandler(OnSessionConnected);
                    this.session.Disconnected += new System.EventHandler(OnSessionDisconnected);
                }

                foreach(Controller child in this.childControllers)
                {
                    if(child is ITitanController)
                    {
                        ((ITitanController)child).Session = value;
                    }
                }

            }
        }
        #endregion

        #region ITitanController
        // SetListClient provides access to the set list object in titan
        protected Weltezo.Titan.Controllers.Session.TitanClientAdaptor<Weltezo.Acw.Titan.ISetList, Weltezo.Acw.Titan.Clients.ISetListStatusEvents> SetListClient
        {
            get { return this.titanSetListClient; }

            // Acts only when the value changes. It moves the TrackUpdated subscription to the new
            // client, so only the current client delivers updates; setting null just unsubscribes.
            set
            {
                if (this.titanSetListClient != value)
                {
                    if (null != this.titanSetListClient)
                    {
                        // remove the event handlers
                        this.titanSetListClient.CallbackEvents.TrackUpdated -= new System.EventHandler<Acw.Titan.Clients.TrackUpdatedEventArgs>(OnTrackUpdated);
                    }

                    this.titanSetListClient = value;

                    if (null != this.titanSetListClient)
                    {
                        // add the event handlers
                        this.titanSetListClient.CallbackEvents.TrackUpdated += new System.EventHandler<Acw.Titan.Clients.TrackUpdatedEventArgs>(OnTrackUpdated);
                    }
                }
            }
        }

        /// <summary>
        /// Null before the session connects and after it disconnects, which is why every caller
        /// checks it before use.
        /// </summary>
        public virtual Weltezo.Acw.Titan.ISetList SetList
        {
            get
            {
                if (null != this.SetListClient)
                {
                    return this.SetListClient.Client;
                }
                else
                {
                    return null;
                }
            }
        }

        protected virtual void OnSessionConnected(object sender, System.EventArgs e)
        {
            // Both lambdas use the same key, ClientId followed by XmlNodeName, so registration and
            // unregistration match. For a client id "A7", the key is "A7trackInfoController".
            this.SetListClient = this.Session.GetClient<Weltezo.Acw.Titan.ISetList,
                Weltezo.Acw.Titan.Clients.ISetListStatusEvents>(c => c.RegisterSetListNotification(string.Concat(this.Session.ClientId, this.XmlNodeName)),
                                c => c.UnRegisterSetListNotification(string.Concat(this.Session.ClientId, this.XmlNodeName)));
        }

        protected virtual void OnSessionDisconnected(object sender, System.EventArgs e)
        {
            // Going through the setter unhooks TrackUpdated from the old client; cached info items
            // and handles are kept.
            this.SetListClient = null;
        }

        private Weltezo.Titan.Controllers.Session.TitanClientAdaptor<Weltezo.Acw.Titan.ISetList, Weltezo.Acw.Titan.Clients.ISetListStatusEvents> titanSetListClient;

        #endregion

        #region TrackInfoController

        /// <summary>
        /// Raised by Delete with the track id before the delete request is sent to the set list.
        /// </summary>
        public event EventHandler<int> OnTrackDeleting;

        /// <summary>
        /// Arguments that are not TrackUpdatedEventArgs, and change types not listed, are ignored.
        /// Any exception is logged as an error and swallowed, so a failing update does not escape
        /// into the callback's caller.
        /// </summary>
        public void OnTrackUpdated(object sender, EventArgs e)
        {
            try
            {
                TrackUpdatedEventArgs te = e as TrackUpdatedEventArgs;
                if(null != te)
                {
                    switch(te.ChangeType)
                    {
                        case SetListTrackChangeType.Changed:
                            // A Track has been updated, which may / may not be the selected track. If there is an info item
                            // for this track, we need to update it.
                            this.UpdateInfoItemAsync(te.TrackId);
                            break;

                        case SetListTrackChangeType.Added:
                            // A track has been added, which may / may not be the selected track
                            // need to update the info item and make sure there is a handle for it.
                            this.UpdateInfoItemAsync(te.TrackId);
                            // Called only for its side effect: it creates and claims a handle if
                            // the track exists. The returned handle is discarded.
                            this.GetHandleFromId(te.TrackId);
                            break;

                        case SetListTrackChangeType.Deleted:
                            // Only the cached info is removed here; the track's handle is released
                            // by Delete, not by this callback.
                            this.RemoveInfoItem(te.TrackId);
                            break;
                    }
                }
            }
            catch(Exception ex)
            {                
                ExceptionManager.LogException(ex , TraceEventType.Error);
            }            
        }

        #endregion

        public Weltezo.Titan.Controllers.Info.TrackStateInfo GetTrack(int trackId)
        {
            // The as-cast yields null when the cached item is not a TrackStateInfo.
            return base.GetInfoItem(trackId) as Weltezo.Titan.Controllers.Info.TrackStateInfo;
        }

        #region InfoController<int>
        /// <summary>
        /// Supplies the TrackStateInfo type that GetTrack and the handle getters later cast cached
        /// items to.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new TrackStateInfo();
        }

        /// <summary>
        /// Fetches the full track record from the set list, stores it on the info and raises
        /// OnUpdated. Nothing happens when there is no set list. A CommunicationException is logged
        /// as a warning and leaves the previous TrackInfo in place; other exceptions propagate.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            if(null != this.SetList)
            {
                try
                {
                    TrackStateInfo trackInfo = info as TrackStateInfo;                                        
                    AcwTrackInformation titanInfo = this.SetList.GetTrack(id); 
                    trackInfo.TrackInfo = titanInfo;                    
                    trackInfo.OnUpdated();
                }
                catch(CommunicationException ce)
                {
                    ExceptionManager.LogException(ce, TraceEventType.Warning);
                }
            }
        }

        /// <summary>
        /// Also forms part of the notification key built in OnSessionConnected.
        /// </summary>
        public override string XmlNodeName
        {
            get { return "trackInfoController"; }
        }
        #endregion            

        #region ITitanController

        public override void RegisterInterfaces() { }

        protected override void RefreshProperties() {}
        #endregion

        #region IInfoController
        public StateInfo GetInfo(global::Weltezo.Titan.Controllers.Handles.Handle handle)
        {            
            // The direct cast means any handle that is not a TrackHandle throws
            // InvalidCastException.
            return base.GetInfoItem(((TrackHandle)handle).TrackId);
        }

        public void RegisterInfoClient(object client , Handle handle)
        {   
         
        }

        public void DeRegisterInfoClient(object client , Handle handle)
        {
         
        }

        #endregion

        #region IHandleProvider
        /// <summary>
        /// Falls back in three steps: the track name; otherwise "Track with page N"; otherwise
        /// "Track" when no track data is cached. For example, an empty name on page 3 gives "Track
        /// with page 3". The shortDescription flag does not change the result.
        /// </summary>
        public string GetDescription(global::Weltezo.Titan.Controllers.Handles.Handle handle, bool shortDescription)
        {
            TrackStateInfo info = GetInfo(handle) as TrackStateInfo;
            if (null != info && null != info.TrackInfo)
            {
                if (!string.IsNullOrEmpty(info.TrackInfo.TrackName))
                    return info.TrackInfo.TrackName;
                else
                    return string.Format("Track with page {0}", info.TrackInfo.Page);
            }
            return "Track";
        }

        /// <summary>
        /// Observers are told before the delete is sent. The remote delete only happens for a
        /// TrackHandle while a set list is present, but the handle is released in every case.
        /// </summary>
        public void Delete(AcwTransactionToken token, Handle handle)
        {
            TrackHandle trackHandle = handle as TrackHandle;
            if(null != trackHandle && null != this.SetList)
            {
                if (OnTrackDeleting != null) OnTrackDeleting(this, trackHandle.TrackId);
                this.SetList.DeleteTrack(token, trackHandle.TrackId);
            }
            this.Handles.ReleaseHandle(token, trackHandle);
        }        

        public bool IsAllowedGroup(Handle handle, string group)
        {
            // No group is allowed for tracks.
            return false;
        }

        #endregion

        #region ILabelled
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            // Only the remote name changes here; the cached TrackInfo is left as it is. GetLegend
            // shows the new name only after the info item is refreshed, for example by a Changed
            // callback.
            TrackHandle trackHandle = handle as TrackHandle;
            if(null != trackHandle && null != this.SetList)
            {
                this.SetList.UpdateTrackName(token, trackHandle.TrackId, newLegend);
            }
        }

        public string GetLegend(Handle handle)
        {
            // Returns the cached name, or an empty string when no track data has been loaded.
            TrackStateInfo info = GetInfo(handle) as TrackStateInfo;
            if (null != info && null != info.TrackInfo)
            {
                return info.TrackInfo.TrackName;
            }
            return string.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
        }

        public int GetIconId(Handle handle)
        {
            // Icon is returned only once TrackInfo is loaded; before that the result is 0.
            TrackStateInfo info = GetInfo(handle) as TrackStateInfo;
            if (null != info && null != info.TrackInfo)
            {
                return info.Icon;
            }
            return 0;
        }
        #endregion

        #region IHaloable Members

        public void SetHalo(AcwTransactionToken token, Handle handle, Weltezo.Acw.Titan.AcwColour newHalo)
        {
            // Like SetLegend, this sends the change to the set list and leaves the cached halo
            // until the next refresh.
            TrackHandle trackHandle = handle as TrackHandle;
            if(null != trackHandle && null != this.SetList)
            {
                this.SetList.UpdateTrackHalo(token, trackHandle.TrackId, newHalo);
            }
        }

        public Weltezo.Acw.Titan.AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            TrackStateInfo info = GetInfo(handle) as TrackStateInfo;
            if (null != info && null != info.TrackInfo)
            {
                // The halo view decides what colour to display from the track's halo, with Empty
                // passed as the second argument.
                return haloView.GetDisplayHalo(info.TrackInfo.Halo, global::Weltezo.Acw.Titan.AcwColour.Empty);
            }
            return global::Weltezo.Acw.Titan.AcwColour.Empty;
        }

        #endregion

        #region IUserNumberable
        /// <summary>
        /// Tracks carry no user numbers. This returns -1 cast to AcwUserNumber, no number is ever
        /// free, numbers cannot be set, the setters do nothing, and the mapping methods return
        /// null.
        /// </summary>
        public Weltezo.Acw.Titan.AcwUserNumber GetUserNumber(Handle handle)
        {
            return (Weltezo.Acw.Titan.AcwUserNumber)(-1);
        }
        public bool IsUserNumberFree(Handle handle, Weltezo.Acw.Titan.AcwUserNumber userNumber)
        {
            return false;
        }

        public Weltezo.Acw.Titan.AcwUserNumber GetNextFreeUserNumber(Handle handle, Weltezo.Acw.Titan.AcwUserNumber start)
        {
            return Weltezo.Acw.Titan.AcwUserNumber.Empty;
        }

        public bool CanSetUserNumber
        {
            get { return false; }
        }

        public void SetUserNumber(AcwTransactionToken token , Handle handle, Weltezo.Acw.Titan.AcwUserNumber userNumber)
        {
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, Weltezo.Acw.Titan.AcwUserNumber> idToUserNumber)
        {
        }

        public Dictionary<int, Weltezo.Acw.Titan.AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }

        public Dictionary<int, Weltezo.Acw.Titan.AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles,
            IEnumerable<Handle> handlesToIgnore,
            ref Weltezo.Acw.Titan.AcwUserNumber start, bool first)
        {
            return null;
        }

        #endregion

        private TitanToHandleMap<TrackHandle> HandleMap
        {
            get { return this.handleMap; }
            set
            {
                // Disposes the outgoing map before replacing it, so only one map is live at a
                // time.
                if (null != this.handleMap)
                {
                    this.handleMap.Dispose();
                }

                this.handleMap = value;
            }
        }

        /// <summary>
        /// Searches for the appropriate track handle and returns it
        /// </summary>
        /// <param name="trackId"></param>
        /// <returns></returns>
        public TrackHandle GetHandle(int trackId)
        {
            // Locking the map makes the lookup, validity check and claim one step, so two threads
            // asking for the same new id cannot both create a handle. The new handle is handed to
            // the controller through ClaimUnassignedHandle rather than added to the map here. The
            // result is null when the id is not in the map and is not valid; for example, -1
            // returns null without contacting the set list.
            lock (this.HandleMap)
            {
                TrackHandle handle;

                if (false == this.HandleMap.TryGetValue(trackId, out handle))
                {
                    if (this.IsTrackIdValid(trackId))
                    { // need to create a handle for this track, and add it to the handle map
                        handle = new TrackHandle(trackId);

                        this.Handles.ClaimUnassignedHandle(handle);
                    }
                }


                return handle;
            }
        }

        private bool IsTrackIdValid(int trackId)
        {
            // Negative ids are rejected without a remote call. Other ids need a connected set list
            // that reports the track exists, so every id is invalid while disconnected.
            bool ret = (trackId >= 0);
            if (ret)
            {
                Weltezo.Acw.Titan.ISetList setList = this.SetList;
                ret = (null != setList) && setList.TrackExists(trackId);
            }
            return ret;
        }

        #region IContainer
        public Handle GetHandleFromId(int trackId)
        {
            return this.GetHandle(trackId);
        }

        /// <summary>
        /// Does nothing; track handles are only created through GetHandle.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {

        }
        #endregion

  

        public HandleController Handles
        {
            get { return this.handleController; }
            set
            {
                // Runs only when the controller changes. It builds a new handle map over the
                // controller, which disposes the old map, and registers this class as the action
                // provider for TrackHandle.
                if (this.handleController != value)
                {
                    this.handleController = value;
                    this.HandleMap = new TitanToHandleMap<TrackHandle>(this.handleController);

                    this.handleController.RegisterHandleActionsController(typeof(TrackHandle), this);
                }
            }
        }
    }
}
