/*
 * Forwards every media-server and user-number operation from the caller to the service channel
 * that the base class exposes as Channel. Each member passes its arguments through unchanged and
 * returns the channel's result as received. The client holds no state beyond the binding and
 * endpoint given at construction. It does no validation, caching, retrying or ordering of its own.
 * Methods taking an AcwTransactionToken hand it to the service untouched, and user-number calls go
 * through a cast of the same channel to IAcwUserNumber. Every member is virtual, so a subclass can
 * replace single operations while the rest keep forwarding.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Media;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these one-line forwards. The WCF
    /// CallbackBehavior settings allow callbacks to run concurrently on several threads, and they
    /// are not marshalled back to the caller's synchronization context.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [CallbackBehaviorAttribute(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class MediaServerClient : AcwSessionClientBase<IMediaServer>, IMediaServer, IAcwUserNumber
    {
        /// <summary>
        /// Stores the binding and endpoint on the base-class properties. No channel call is made
        /// here, so nothing is contacted until the first forwarded member runs.
        /// </summary>
        public MediaServerClient(Binding binding, EndpointAddress endpoint)
        {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }

        /// <summary>
        /// Sets neither ChannelBinding nor Endpoint, so both keep whatever values the base class
        /// supplies.
        /// </summary>
        public MediaServerClient()
        { }

        #region IMediaServer Members

        /// <summary>
        /// The id collection goes to the service unchecked, whether it is null, empty or has
        /// duplicates. The returned sequence is handed back as is, with no filtering.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Ai.MediaServerInformation> GetAvailableMediaServerInformation(System.Collections.Generic.IEnumerable<string> serverDeviceIds) { return base.Channel.GetAvailableMediaServerInformation(serverDeviceIds); }
        
        public virtual void AddMediaBank(string serverId, string bankName, Weltezo.Acw.Titan.AcwClientId clientId) { base.Channel.AddMediaBank(serverId, bankName, clientId); }
        
        public virtual void SetControlLookupUpdateBlock(bool block) { base.Channel.SetControlLookupUpdateBlock(block); }
        
        /// <summary>
        /// StartMediaUpload, SendMediaUploadData, FinishMediaUpload and CleanUpFailedUpload are
        /// separate channel calls. This client does not enforce their order or track an upload
        /// between them. The caller must keep serverId and clientId consistent across the sequence
        /// and act on each bool result itself.
        /// </summary>
        public virtual bool StartMediaUpload(string serverId, string filename, string bank, Weltezo.Acw.Titan.AcwClientId clientId) { return base.Channel.StartMediaUpload(serverId, filename, bank, clientId); }
        
        /// <summary>
        /// The buffer array is passed whole, alongside bytesRead. This method does not slice it
        /// down to the bytesRead length before sending.
        /// </summary>
        public virtual bool SendMediaUploadData(string serverId, byte[] buffer, int bytesRead, Weltezo.Acw.Titan.AcwClientId clientId) { return base.Channel.SendMediaUploadData(serverId, buffer, bytesRead, clientId); }
        
        public virtual bool FinishMediaUpload(string serverId, bool transcode, Weltezo.Acw.Titan.AcwClientId clientId) { return base.Channel.FinishMediaUpload(serverId, transcode, clientId); }
        
        /// <summary>
        /// Takes the same serverId, filename, bank and clientId values as StartMediaUpload. Nothing
        /// here remembers them from the start call, so the caller has to supply them again.
        /// </summary>
        public virtual void CleanUpFailedUpload(string serverId, string filename, string bank, Weltezo.Acw.Titan.AcwClientId clientId) { base.Channel.CleanUpFailedUpload(serverId, filename, bank, clientId); }
        
        public virtual void UpdateServerSwatches(System.Collections.Generic.IEnumerable<string> serverDeviceIds) { base.Channel.UpdateServerSwatches(serverDeviceIds); }
        
        public virtual Weltezo.Acw.Titan.Media.TitanSurfaceInformation GetSurfaceInformation(int surfaceId) { return base.Channel.GetSurfaceInformation(surfaceId); }
        
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.Media.TitanSurfaceInformation> GetAllSurfaceInformation() { return base.Channel.GetAllSurfaceInformation(); }
        
        public virtual bool DoesSurfaceExist(int surfaceId) { return base.Channel.DoesSurfaceExist(surfaceId); }
        
        /// <summary>
        /// The tuple from the service is returned untouched. The caller reads both the int and the
        /// int sequence straight from the channel's reply.
        /// </summary>
        public virtual System.Tuple<int, System.Collections.Generic.IEnumerable<int>> CreateSurface(AcwTransactionToken token, Weltezo.Acw.Ai.TitanSurfaceType type) { return base.Channel.CreateSurface(token, type); }
        
        public virtual void DeleteSurface(AcwTransactionToken token, int surfaceId) { base.Channel.DeleteSurface(token, surfaceId); }

        /// <summary>
        /// Sends the whole id collection in one channel call rather than looping over
        /// DeleteSurface, so all ids travel under the single token.
        /// </summary>
        public virtual void DeleteSurfaces(AcwTransactionToken token, System.Collections.Generic.IEnumerable<int> surfaceIds) { base.Channel.DeleteSurfaces(token, surfaceIds); }
        
        /// <summary>
        /// The property value is a TitanProperty generic over TitanSurfaceProperties and is passed
        /// to the service unchanged.
        /// </summary>
        public virtual void SetSurfacePropertyValue(AcwTransactionToken token, int surfaceId, TitanProperty<Weltezo.Acw.Titan.Media.TitanSurfaceProperties> value) { base.Channel.SetSurfacePropertyValue(token, surfaceId, value); }
        
        public virtual int CreateSurfaceLayer(AcwTransactionToken token, int surfaceId) { return base.Channel.CreateSurfaceLayer(token, surfaceId); }
        
        public virtual void SetSurfaceLayerSpeedSource(AcwTransactionToken token, int layerId, Weltezo.Acw.Titan.AcwMaster master) { base.Channel.SetSurfaceLayerSpeedSource(token, layerId, master); }
        
        public virtual void CreateAndAssignTestSurface(AcwTransactionToken token, string serverDeviceId, string url) { base.Channel.CreateAndAssignTestSurface(token, serverDeviceId, url); }
        
        public virtual void AssignSurface(AcwTransactionToken token, int surfaceId, string serverDeviceId, int outputIndex) { base.Channel.AssignSurface(token, surfaceId, serverDeviceId, outputIndex); }
        
        public virtual void UnassignSurface(AcwTransactionToken token, int surfaceId) { base.Channel.UnassignSurface(token, surfaceId); }
        
        public virtual void WipeMediaServerShow(string serverDeviceId) { base.Channel.WipeMediaServerShow(serverDeviceId); }
        
        public virtual void SetSurfaceLayerControlState(string serverDeviceId, Weltezo.Acw.Ai.SurfaceLayerControlStates layerControlState) { base.Channel.SetSurfaceLayerControlState(serverDeviceId, layerControlState); }
        
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Ai.AiSurfaceInformation> GetAllSurfacesOnServer(string serverDeviceId) { return base.Channel.GetAllSurfacesOnServer(serverDeviceId); }

        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Ai.AiSurfaceInformation> GetUnmatchedSurfacesOnServer(string serverDeviceId) { return base.Channel.GetUnmatchedSurfacesOnServer(serverDeviceId); }
        
        /// <summary>
        /// Passes the server device id, the Titan surface id and the AiSurfaceInformation object
        /// together in one call. The resulting tuple comes back unmodified.
        /// </summary>
        public virtual System.Tuple<int, System.Collections.Generic.IEnumerable<int>> LinkSurfaceFromServer(AcwTransactionToken token, string serverDeviceId, int titanSurfaceId, Weltezo.Acw.Ai.AiSurfaceInformation aiSurface) { return base.Channel.LinkSurfaceFromServer(token, serverDeviceId, titanSurfaceId, aiSurface); }
        
        /// <summary>
        /// Both sequences in the returned tuple come straight from the service, and no merging
        /// happens in the client.
        /// </summary>
        public virtual System.Tuple<System.Collections.Generic.IEnumerable<int>, System.Collections.Generic.IEnumerable<int>> PullSurfacesFromServer(AcwTransactionToken token, string serverDeviceId) { return base.Channel.PullSurfacesFromServer(token, serverDeviceId); }
        
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Ai.MediaServerNdiPreviewInformation> GetAllNdiPreviewInfo() { return base.Channel.GetAllNdiPreviewInfo(); }
        
        public virtual void SetAutoNdiPreviews(string serverDeviceId, bool autoNdiPreviews) { base.Channel.SetAutoNdiPreviews(serverDeviceId, autoNdiPreviews); }
        
        /// <summary>
        /// This overlay toggle is addressed by NDI stream name. The neighbouring overlay calls use
        /// surface or group ids instead.
        /// </summary>
        public virtual void ToggleSampleRegionNDIOverlay(string streamName, bool activate) { base.Channel.ToggleSampleRegionNDIOverlay(streamName, activate); }
        
        public virtual void ToggleFixturePositionOverlay(int surfaceId) { base.Channel.ToggleFixturePositionOverlay(surfaceId); }
        
        public virtual void ClearAllFixturePositionOverlays() { base.Channel.ClearAllFixturePositionOverlays(); }
        
        public virtual void UpdateFixturePositionOverlay(int groupId, System.Collections.Generic.IEnumerable<int> selectedFixtureIds) { base.Channel.UpdateFixturePositionOverlay(groupId, selectedFixtureIds); }
        
        #endregion // IMediaServer Members

        #region IAcwUserNumber Members

        /// <summary>
        /// User number calls are routed through the IAcwUserNumber view of the channel, so the
        /// service contract must also implement that interface or the cast throws
        /// InvalidCastException.
        /// </summary>
        public virtual int GetTitanIdFromUserNumber(AcwUserNumber userNumber) { return ((IAcwUserNumber)base.Channel).GetTitanIdFromUserNumber(userNumber); }

        /// <summary>
        /// Each user-number member casts Channel to IAcwUserNumber afresh on every call. Nothing is
        /// cached between calls, so the cast is checked each time.
        /// </summary>
        public virtual void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber) { ((IAcwUserNumber)base.Channel).SetUserNumber(token, titanId, userNumber); }

        public virtual void SetUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber) { ((IAcwUserNumber)base.Channel).SetUserNumbers(token, idToUserNumber); }

        /// <summary>
        /// start is passed by ref, so whatever value the channel call leaves in it is written back
        /// into the caller's variable. The returned dictionary comes from the service as is.
        /// </summary>
        public virtual Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first) { return ((IAcwUserNumber)base.Channel).GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first); }

        public virtual bool DoesUserNumberExist(AcwUserNumber userNumber) { return ((IAcwUserNumber)base.Channel).DoesUserNumberExist(userNumber); }

        /// <summary>
        /// The search for a free number in the direction given by searchup runs on the service
        /// side. This method only relays start and the flag.
        /// </summary>
        public virtual AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup) { return ((IAcwUserNumber)base.Channel).GetNextFreeUserNumber(start, searchup); }

        #endregion // IAcwUserNumber Members
    }   
}
