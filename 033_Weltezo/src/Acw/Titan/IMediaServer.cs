/*
 * Declares the session-bound WCF service contract for querying and driving media servers: reading
 * server and bank details, uploading media files, and creating, configuring, assigning, linking
 * and pulling surfaces and their layers. It extends IAcwUserNumber, so its operations come
 * alongside those of that contract. Servers are named by string device IDs, while surfaces, layers
 * and groups use int IDs. Surface edits carry an AcwTransactionToken, whereas bank and upload
 * calls pass an AcwClientId. SessionMode.Required means the binding must support sessions, so the
 * start, data and finish calls of an upload should go over one session channel.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan.Media;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Used for controlling and communicating with Media Servers.
    /// </summary>
    /// <ver>13.0.002.003</ver>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IMediaServer : IAcwUserNumber
    {
        #region Details
        /// <summary>
        /// ServiceKnownType registers the bank and file information types with the serializer, so
        /// values of those types can be exchanged in the result, not only the declared
        /// MediaServerInformation.
        /// </summary>
        [OperationContract, ServiceKnownType(typeof(MediaServerInformation)),
         ServiceKnownType(typeof(MediaServerBankInformation)), ServiceKnownType(typeof(MediaServerFileInformation))]
        IEnumerable<MediaServerInformation> GetAvailableMediaServerInformation(IEnumerable<string> serverDeviceIds);

        [OperationContract]
        void AddMediaBank(string serverId, string bankName, AcwClientId clientId);

        [OperationContract]
        void SetControlLookupUpdateBlock(bool block);

        [OperationContract]
        bool StartMediaUpload(string serverId, string filename, string bank, AcwClientId clientId);

        /// <summary>
        /// The byte array and bytesRead are passed together. Like the start and finish calls, this
        /// returns a bool, so each step of an upload reports its own outcome.
        /// </summary>
        [OperationContract]
        bool SendMediaUploadData(string serverId, byte[] buffer, int bytesRead, AcwClientId clientId);

        /// <summary>
        /// Finalizes a media upload.
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="transcode"></param>
        /// <returns>True if successful.</returns>
        [OperationContract]
        bool FinishMediaUpload(string serverId, bool transcode, AcwClientId clientId);

        /// <summary>
        /// Takes the same server, filename and bank values as StartMediaUpload, so a caller must
        /// keep them in order to clean up after a failed step.
        /// </summary>
        [OperationContract]
        void CleanUpFailedUpload(string serverId, string filename, string bank, AcwClientId clientId);

        [OperationContract]
        void UpdateServerSwatches(IEnumerable<string> serverDeviceIds);
        #endregion

        #region Surfaces

        [OperationContract, ServiceKnownType(typeof(TitanSurfaceInformation))]
        TitanSurfaceInformation GetSurfaceInformation(int surfaceId);

        [OperationContract, ServiceKnownType(typeof(TitanSurfaceInformation))]
        IEnumerable<TitanSurfaceInformation> GetAllSurfaceInformation();

        [OperationContract]
        bool DoesSurfaceExist(int surfaceId);

        /// <summary>
        /// The result pairs one int with a collection of ints. LinkSurfaceFromServer returns the
        /// same shape.
        /// </summary>
        [OperationContract]
        Tuple<int, IEnumerable<int>> CreateSurface(AcwTransactionToken token, TitanSurfaceType type);

        [OperationContract]
        void DeleteSurface(AcwTransactionToken token, int surfaceId);

        [OperationContract]
        void DeleteSurfaces(AcwTransactionToken token, IEnumerable<int> surfaceIds);

        /// <summary>
        /// The listed known types, among them AcwColour, AcwUserNumber, TitanSurfaceType and
        /// System.Drawing.Size, are registered so the serializer can handle them wherever they
        /// occur inside the property argument.
        /// </summary>
        [OperationContract,
         ServiceKnownType(typeof(TitanSurfaceProperties)), ServiceKnownType(typeof(AcwColour)),
         ServiceKnownType(typeof(AcwUserNumber)), ServiceKnownType(typeof(TitanSurfaceType)),
         ServiceKnownType(typeof(System.Drawing.Size))]
        void SetSurfacePropertyValue(AcwTransactionToken token, int surfaceId, TitanProperty<TitanSurfaceProperties> value);

        [OperationContract]
        int CreateSurfaceLayer(AcwTransactionToken token, int surfaceId);

        /// <summary>
        /// Specifies the master that will control the speed/Hz of the surface layer.
        /// </summary>
        [OperationContract]
        void SetSurfaceLayerSpeedSource(AcwTransactionToken token, int layerId, AcwMaster master);

        [OperationContract]
        void CreateAndAssignTestSurface(AcwTransactionToken token, string serverDeviceId, string url);

        [OperationContract]
        void AssignSurface(AcwTransactionToken token, int surfaceId, string serverDeviceId, int outputIndex);

        [OperationContract]
        void UnassignSurface(AcwTransactionToken token, int surfaceId);

        [OperationContract]
        void WipeMediaServerShow(string serverDeviceId);

        [OperationContract]
        void SetSurfaceLayerControlState(string serverDeviceId, SurfaceLayerControlStates layerControlState);

        /// <summary>
        /// AiLayerInformation and TitanSurfaceType are registered as known types so that values of
        /// those types inside the returned surface information can be deserialized by clients. The
        /// unmatched variant below carries the same registrations.
        /// </summary>
        [OperationContract, ServiceKnownType(typeof(AiLayerInformation)), ServiceKnownType(typeof(TitanSurfaceType))]
        IEnumerable<AiSurfaceInformation>  GetAllSurfacesOnServer(string serverDeviceId);

        [OperationContract, ServiceKnownType(typeof(AiLayerInformation)), ServiceKnownType(typeof(TitanSurfaceType))]
        IEnumerable<AiSurfaceInformation>  GetUnmatchedSurfacesOnServer(string serverDeviceId);

        [OperationContract]
        Tuple<int, IEnumerable<int>> LinkSurfaceFromServer(AcwTransactionToken token, string serverDeviceId, int titanSurfaceId, AiSurfaceInformation aiSurface);

        [OperationContract]
        Tuple<IEnumerable<int>, IEnumerable<int>> PullSurfacesFromServer(AcwTransactionToken token, string serverDeviceId);

        /// <summary>
        /// The declared item type is MediaServerNdiPreviewInformation, but
        /// MediaServerNdiStreamInformation is also registered, so that type can appear in the
        /// returned sequence or within its items.
        /// </summary>
        [OperationContract, ServiceKnownType(typeof(MediaServerNdiStreamInformation))]
        IEnumerable<MediaServerNdiPreviewInformation> GetAllNdiPreviewInfo();

        [OperationContract]
        void SetAutoNdiPreviews(string serverDeviceId, bool autoNdiPreviews);

        [OperationContract]
        void ToggleSampleRegionNDIOverlay(string streamName, bool activate);

        [OperationContract]
        void ToggleFixturePositionOverlay(int surfaceId);

        [OperationContract]
        void ClearAllFixturePositionOverlays();

        /// <summary>
        /// Takes a group ID and a set of fixture IDs, unlike the overlay toggles above, which take
        /// a stream name or a surface ID.
        /// </summary>
        [OperationContract]
        void UpdateFixturePositionOverlay(int groupId, IEnumerable<int> selectedFixtureIds);
        #endregion Surfaces
    }
}
