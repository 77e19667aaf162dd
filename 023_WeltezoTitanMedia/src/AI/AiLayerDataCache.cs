/*
 * Keeps the latest control bytes for each layer, keyed by layer id. The media-control caching path
 * writes into it, and each pass copies it out to the buffer.
 */
using System.Collections.Generic;

namespace Weltezo.TitanMedia.AI
{
    internal class AiLayerDataCache
    {
        public Dictionary<int, AiLayerData> LayerData = new Dictionary<int, AiLayerData>();

        public void SetValue(int surfaceIndex, int layerIndex, int layerId, int controlOffset, byte value)
        {
            AiLayerData layerData;
            // An entry is created on its first write. The surface and layer indices are
            // overwritten on every write, so the last caller's placement wins.
            if (LayerData.TryGetValue(layerId, out layerData) == false)
                layerData = new AiLayerData();

            layerData.SetValue(controlOffset, value);
            layerData.layerId = layerId;
            layerData.surfaceIndex = surfaceIndex;
            layerData.layerIndex = layerIndex;

            LayerData[layerId] = layerData;
        }

        public void Clear()
        {
            this.LayerData.Clear();
        }

        public void Clear(IEnumerable<int> layerDataToRemove)
        {
            foreach (int layerId in layerDataToRemove)
                LayerData.Remove(layerId);
        }

        public void Remove(int layerId)
        {
            LayerData.Remove(layerId);
        }
    }
}
