/*
 * Client proxy for the media engine: every member passes its arguments unchanged to the channel of
 * the duplex base. Engine callbacks go to the IMediaEngineTalkback that the constructor wraps in
 * an InstanceContext. Calls block or run asynchronously as the contract makes them. The proxy adds
 * no retries, caching or error handling, so exceptions from the channel reach the caller directly.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Media;
using Weltezo.Acw.Titan.PixelMapper;

namespace Weltezo.Acw.Dfe.MediaProcessing
{
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these forwarders rather than into them.
    /// </summary>
    [DebuggerStepThrough]
    public class MediaEngineClient : AcwDuplexClientBase<IMediaEngine>, IMediaEngine
    {
        /// <summary>
        /// Channel comes from AcwDuplexClientBase, built from the endpoint configuration name and
        /// address passed here.
        /// </summary>
        public MediaEngineClient(IMediaEngineTalkback talkback, string endpointConfigurationName, string address)
            : base(new InstanceContext(talkback), endpointConfigurationName, address) { }
        /// <summary>
        /// Task-returning members return the channel's Task as it is, without awaiting it here.
        /// </summary>
        public Task CacheGroupInformation(List<GroupMediaInformation> groups) => Channel.CacheGroupInformation(groups);
        public Task WipeCachedGroupInformation() => Channel.WipeCachedGroupInformation();
        public Task UpdateActiveGroups(IDictionary<int, SurfaceEffectState> groupToSurfaceEffect) =>
            Channel.UpdateActiveGroups(groupToSurfaceEffect);
        public bool WipeCurrentShow() => Channel.WipeCurrentShow();
        /// <summary>
        /// SaveCurrentProject is one-way in the contract, so this returns once the message is sent,
        /// with no result or fault.
        /// </summary>
        public void SaveCurrentProject(bool autoSave) => Channel.SaveCurrentProject(autoSave);
        public bool SetSurfaceLayerControlState(SurfaceLayerControlStates layerControlState) =>
            Channel.SetSurfaceLayerControlState(layerControlState);
        public IEnumerable<AiSurfaceInformation> GetAllSurfaceInformation() => Channel.GetAllSurfaceInformation();
        /// <summary>
        /// createUnmatched is passed through as it is; the engine decides which surfaces get
        /// created.
        /// </summary>
        public IEnumerable<int> SyncTitanSurfaces(IEnumerable<Ai.TitanSurfaceDescription> titanSurfaces, bool createUnmatched) =>
            Channel.SyncTitanSurfaces(titanSurfaces, createUnmatched);
        public bool DeleteSurface(int surfaceId) => Channel.DeleteSurface(surfaceId);
        public Task SetSurfaceProperty(int surfaceId,
            TitanProperty<TitanSurfaceProperties> value) => Channel.SetSurfaceProperty(surfaceId, value);
        public Task SetSurfaceTitanId(int surfaceIndex, int surfaceId) => Channel.SetSurfaceTitanId(surfaceIndex, surfaceId);
        public Task SetSurfaceTitanIds(Dictionary<int,int> surfaceIdToIndex) => Channel.SetSurfaceTitanIds(surfaceIdToIndex);
        public Task SetAllSurfaceProperties(IEnumerable<Ai.TitanSurfaceDescription> surfaceDescriptions) =>
            Channel.SetAllSurfaceProperties(surfaceDescriptions);
        public Task SetSurfaceProperties(Ai.TitanSurfaceDescription surfaceDescription) =>
            Channel.SetSurfaceProperties(surfaceDescription);
        public Task UpdateSurfaceOutputs(int surfaceId, List<int> outputs) => Channel.UpdateSurfaceOutputs(surfaceId, outputs);
        public Task ToggleSampleRegionNDIOverlay(string streamName, bool activate) =>
            Channel.ToggleSampleRegionNDIOverlay(streamName, activate);
        public bool ToggleFixturePositionOverlay(int surfaceId, bool activate) =>
            Channel.ToggleFixturePositionOverlay(surfaceId, activate);
        public Task UpdateFixturePositionOverlay(int groupId, IEnumerable<int> selectedFixtureIds) =>
            Channel.UpdateFixturePositionOverlay(groupId, selectedFixtureIds);
        public Task SetLayerSpeedSource(int layerId, AcwMaster master) => Channel.SetLayerSpeedSource(layerId, master);
        public Task<AiSwatchInformationCollection> GetAllSwatchInformation() => Channel.GetAllSwatchInformation();
        public IEnumerable<AiSwatchInformation> GetSwatchInformation(int bankIndex, int mediaIndex) =>
            Channel.GetSwatchInformation(bankIndex, mediaIndex);
        public Task UpdateLibraryControlFunctionLegendLookup(
            Dictionary<string, Dictionary<ulong, Dictionary<int, AcwFixtureControlFunctionLookupValue>>> libraryLookup) =>
            Channel.UpdateLibraryControlFunctionLegendLookup(libraryLookup);
        public Task UpdateLayerEffectControlFunctionLegendLookup() =>
            Channel.UpdateLayerEffectControlFunctionLegendLookup();
        public Task<MediaServerNdiPreviewInformation> GetNdiPreviewInfo() => Channel.GetNdiPreviewInfo();
        /// <summary>
        /// SetAutoNdiPreviews and CleanUpFailedUpload return void but are not one-way, so they
        /// still wait for the engine's reply and can raise its faults.
        /// </summary>
        public void SetAutoNdiPreviews(bool autoNdiPreviews) => Channel.SetAutoNdiPreviews(autoNdiPreviews);
        public bool GetAutoNdiPreviewState() => Channel.GetAutoNdiPreviewState();
        
        // Media Server A.K.A. Prism
        public Task<MediaServerInformation> GetMediaServerInfo() => Channel.GetMediaServerInfo();
        public Task AddMediaBank(string bankName) => Channel.AddMediaBank(bankName);
        /// <summary>
        /// This class puts the upload calls in no order, so the caller must make them in the order
        /// the engine expects and pass the same AcwClientId to each.
        /// </summary>
        public bool StartMediaUpload(string filename, string bank, AcwClientId clientId) =>
            Channel.StartMediaUpload(filename, bank, clientId);
        public bool SendMediaUploadData(byte[] buffer, int bytesRead, AcwClientId clientId) =>
            Channel.SendMediaUploadData(buffer, bytesRead, clientId);
        public bool FinishMediaUpload(bool transcode, AcwClientId clientId) =>
            Channel.FinishMediaUpload(transcode, clientId);
        public void CleanUpFailedUpload(string filename, string bank, AcwClientId clientId) =>
            Channel.CleanUpFailedUpload(filename, bank, clientId);
        public bool IsPrismConnected() => Channel.IsPrismConnected();
        
        // IAcwServiceKeepAlive
        public virtual bool Ping() => Channel.Ping();
    }
}
