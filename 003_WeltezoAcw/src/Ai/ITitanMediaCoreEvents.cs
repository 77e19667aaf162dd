/*
 * Declares a COM interface for querying and driving a media server: its type and outputs,
 * projects, surfaces and their layers, DMX addresses, sampling overlays, NDI preview streams,
 * pixel data, and media banks and uploads. Every member except SetLayerControlValues returns a
 * bool and hands its values back through ref parameters. Surfaces are addressed by surfaceIndex,
 * and layers by a surfaceIndex together with a layerIndex. Methods named Fill take their argument
 * by ref, so the implementer may assign the caller's variable a new instance rather than only
 * filling the one passed in.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai {
    /// <summary>
    /// The Guid and InterfaceIsIUnknown fix the COM identity and vtable, and vtable slots follow
    /// declaration order. Changing the Guid, reordering members or altering a signature therefore
    /// breaks callers built against the current layout.
    /// </summary>
    [Guid("BE0F7751-106E-4552-ACEE-6D40B7691A2E")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITitanMediaCoreEvents {

        #region Getters & Setters

        // Core 
        bool GetMediaServerType(ref MediaServerType type);

        bool SetMediaServerType(MediaServerType type);

        bool GetNumberOutputs(ref int numberOfOutputs);

        bool GetBankCount(ref int bankCount);

        bool GetBankName(int bankIndex, ref string bankName);

        bool GetFileCount(int bankIndex, ref int fileCount);

        // Project

        bool NewShow(string showName);

        bool SetArtNetControlState(bool status);

        bool SaveCurrentProject(bool autoSave);

        // Surfaces

        bool FillAiSurfaceInformation(ref List<AiSurfaceInformation> surfaces);

        bool CreateSurface(TitanSurfaceType type, int titanId);

        bool DeleteSurface(int surfaceIndex);

        bool GetSurfaceTitanId(int surfaceIndex, ref int titanId);

        bool SetSurfaceTitanId(int surfaceIndex, int titanId);

        bool GetSurfaceType(int surfaceIndex, ref TitanSurfaceType type);

        bool GetSurfaceName(int surfaceIndex, ref string name);

        bool SetSurfaceName(int surfaceIndex, string name);

        bool GetSurfaceCanvasResolution(int surfaceIndex, ref int x, ref int y);

        bool SetSurfaceCanvasResolution(int surfaceIndex, int x, int y);

        /// <summary>
        /// layerOrder is a bool, so the render order has only two possible settings.
        /// </summary>
        bool GetLayerRenderOrder(int surfaceIndex, ref bool layerOrder);

        bool SetLayerRenderOrder(int surfaceIndex, bool layerOrder);

        bool GetSurfaceLayerCount(int surfaceIndex, ref int layerCount);

        bool UpdateSurfaceOutputs(int surfaceIndex, List<int> attachedOutputs);

        bool SetSurfaceControlState(int surfaceIndex, bool controlState);

        // Layers

        bool CreateSurfaceLayer(int surfaceIndex);

        bool CreateSurfaceLayers(int surfaceIndex, int amount);

        bool DeleteSurfaceLayer(int surfaceIndex, int layerIndex);

        bool DeleteSurfaceLayers(int surfaceIndex, int startingLayerIndex, int amount);

        /// <summary>
        /// Universe and channel come back together through two ref parameters, and SetDMXAddress
        /// takes the same pair by value.
        /// </summary>
        bool GetDMXAddress(int surfaceIndex, int layerIndex, ref int universe, ref int channel);

        bool SetDMXAddress(int surfaceIndex, int layerIndex, int universe, int channel);

        // Streaming Values

        void SetLayerControlValues(int surfaceIndex, int layerIndex, byte[] values, float speedMultiplier, float bpmOverride);

        // Sampling

        bool ToggleSampleRegionNDIOverlay(string streamName, bool activate);

        bool ToggleSamplePointOverlay(int surfaceIndex, bool activate);

        bool UpdateSelectedPoints(double x1, double y1, double x2, double y2);

        /// <summary>
        /// Accepts any sequence, so a deferred query passed here runs when, and as often as, the
        /// implementation enumerates it.
        /// </summary>
        bool UpdateUnselectedPoints(IEnumerable<AcwFixtureLocation> locations);

        // Outputs
        bool GetOutputName(int outputIndex, ref string name);

        /// <summary>
        /// Unlike every other setter, this one takes its value by ref.
        /// </summary>
        bool SetOutputName(int outputIndex, ref string name);

        bool GetOutputResolution(int outputIndex, ref int width, ref int height);

        /// <summary>
        /// Returns one AiOutputInformation through ref, alongside the separate name and resolution
        /// getters above.
        /// </summary>
        bool GetOutputInformation(int outputIndex, ref AiOutputInformation output);

        // Media

        /// <summary>
        /// Returns the metadata associated with an Ai recognized file.
        /// </summary>
        /// <param name="bankIndex">The bank index.</param>
        /// <param name="fileIndex">Index of the file in the bank</param>
        /// <param name="bankName">Name of the bank.</param>
        /// <param name="fileArtNetChannelId">The Art-Net channel id of the file.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="transcodeState">State of the transcode.</param>
        bool GetFileMetadata(int bankIndex, int fileIndex, ref string bankName, ref int fileArtNetChannelId, ref string filename, ref int transcodeState);

        bool GenerateThumbnail(int bankIndex, int fileIndex, int width, int height);

        // Layer FX
        bool FillEffectCollection(ref List<AiLayerFXInformation> effectCollection);

        // Previews NDI 
        bool GetNdiPreviewStreams(ref List<MediaServerNdiStreamInformation> streams);

        bool GetAutoNdiPreviewState(ref bool autoNdiPreviews);

        bool SetAutoNdiPreviewState(bool autoNdiPreviews);

        // Pixel Data
        bool GetPixelDataFromSurface(int surfaceIndex, ref MediaServerPixelData pixelData);

        bool SubscribeToSurfacePixelData(int surfaceIndex);

        bool UnsubscribeFromSurfacePixelData(int surfaceIndex);

        // General Media
        bool FillMediaInfo(ref MediaServerInformation info);

        bool AddMediaBank(string bankName);

        /// <summary>
        /// Hands the path for the incoming file back through ref filePath. EndMediaUpload is the
        /// only other member that also takes a clientId.
        /// </summary>
        bool GetPathForIncomingFile(string filename, string bank, string clientId, ref string filePath);

        bool EndMediaUpload(bool transcode, string clientId);

        #endregion  Getters & Setters

    }
}
