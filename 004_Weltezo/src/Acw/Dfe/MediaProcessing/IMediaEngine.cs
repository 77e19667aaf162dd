/*
 * Service contract of the media engine, with IMediaEngineTalkback as its callback and a keep-alive
 * ping from IAcwServiceKeepAlive. It covers cached and active group data, show and project state,
 * surfaces with their Titan ids and outputs, overlays, swatches, control-function legends, NDI
 * previews, a media server with banks, and media upload operations. Calls that return a value, a
 * Task or void wait for the engine's reply unless marked one-way.
 */
using System.Collections.Generic;
using System.Drawing;
using System.ServiceModel;
using System.Threading.Tasks;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Dfe.MediaProcessing;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Media;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Menus.Property;

namespace Weltezo.Acw.Dfe.MediaProcessing
{
    [ServiceContract(CallbackContract = typeof(IMediaEngineTalkback))]
    public interface IMediaEngine : IAcwServiceKeepAlive
    {
        [OperationContract]
        Task CacheGroupInformation(List<GroupMediaInformation> groups);

        [OperationContract]
        Task WipeCachedGroupInformation();

        [OperationContract]
        Task UpdateActiveGroups(IDictionary<int, SurfaceEffectState> groupToSurfaceEffect);

        [OperationContract]
        bool WipeCurrentShow();
        
        /// <summary>
        /// This call is one-way, so the caller learns nothing about whether the save succeeded or
        /// failed.
        /// </summary>
        [OperationContract( IsOneWay = true)]
        void SaveCurrentProject(bool autoSave);
        
        [OperationContract]
        bool SetSurfaceLayerControlState(SurfaceLayerControlStates layerControlState);

        [OperationContract]
        IEnumerable<AiSurfaceInformation> GetAllSurfaceInformation();

        [OperationContract]
        IEnumerable<int> SyncTitanSurfaces(IEnumerable<Ai.TitanSurfaceDescription> titanSurfaces, bool createUnmatched);

        [OperationContract]
        bool DeleteSurface(int surfaceId);
        
        /// <summary>
        /// Size is listed as a known type so a System.Drawing.Size held inside the property value
        /// can be serialised.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(Size))]
        Task SetSurfaceProperty(int surfaceId, TitanProperty<TitanSurfaceProperties> value);

        /// <summary>
        /// Arguments here run index then id, while the dictionary for SetSurfaceTitanIds is named
        /// id-to-index, so check which side is the key before changing either.
        /// </summary>
        [OperationContract]
        Task SetSurfaceTitanId(int surfaceIndex, int surfaceId);

        [OperationContract]
        Task SetSurfaceTitanIds(Dictionary<int,int> surfaceIdToIndex);

        [OperationContract]
        Task SetAllSurfaceProperties(IEnumerable<Ai.TitanSurfaceDescription> surfaceDescriptions);

        [OperationContract]
        Task SetSurfaceProperties(Ai.TitanSurfaceDescription surfaceDescription);

        [OperationContract]
        Task UpdateSurfaceOutputs(int surfaceId, List<int> outputs);
        
        [OperationContract]
        Task ToggleSampleRegionNDIOverlay(string streamName, bool activate);
        
        [OperationContract]
        bool ToggleFixturePositionOverlay(int surfaceId, bool activate);

        [OperationContract]
        Task UpdateFixturePositionOverlay(int groupId, IEnumerable<int> selectedFixtureIds);
        
        [OperationContract]
        Task SetLayerSpeedSource(int layerId, AcwMaster master);
        
        [OperationContract]
        Task<AiSwatchInformationCollection> GetAllSwatchInformation();
        
        [OperationContract]
        IEnumerable<AiSwatchInformation> GetSwatchInformation(int bankIndex, int mediaIndex);
        
        /// <summary>
        /// The whole three-level lookup, keyed by string, then ulong, then int, is sent on every
        /// call.
        /// </summary>
        [OperationContract]
        Task UpdateLibraryControlFunctionLegendLookup(Dictionary<string, Dictionary<ulong, Dictionary<int, AcwFixtureControlFunctionLookupValue>>> libraryLookup);
        
        [OperationContract]
        Task UpdateLayerEffectControlFunctionLegendLookup();
       
        [OperationContract]
        [ServiceKnownType(typeof(MediaServerNdiStreamInformation))]
        Task<MediaServerNdiPreviewInformation> GetNdiPreviewInfo();
        
        [OperationContract]
        void SetAutoNdiPreviews(bool autoNdiPreviews);
        
        [OperationContract]
        bool GetAutoNdiPreviewState();

        // Media Server A.K.A. Prism
        [OperationContract]
        [ServiceKnownType(typeof(MediaServerInformation))]
        [ServiceKnownType(typeof(MediaServerBankInformation))]
        [ServiceKnownType(typeof(MediaServerFileInformation))]
        Task<MediaServerInformation> GetMediaServerInfo();
        
        [OperationContract]
        Task AddMediaBank(string bankName);
        
        /// <summary>
        /// The four upload operations all take an AcwClientId, which is the only argument they have
        /// in common.
        /// </summary>
        [OperationContract]
        bool StartMediaUpload(string filename, string bank, AcwClientId clientId);
        
        /// <summary>
        /// The whole buffer array is serialised whatever bytesRead says, so a large buffer with a
        /// short final read still sends every byte.
        /// </summary>
        [OperationContract]
        bool SendMediaUploadData(byte[] buffer, int bytesRead, AcwClientId clientId);
        
        [OperationContract]
        bool FinishMediaUpload(bool transcode, AcwClientId clientId);
        
        [OperationContract]
        void CleanUpFailedUpload(string filename, string bank, AcwClientId clientId);
        
        [OperationContract]
        bool IsPrismConnected();
    }
}
