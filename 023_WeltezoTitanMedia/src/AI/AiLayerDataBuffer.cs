/*
 * Holds a reusable list of layer snapshots copied from the cache. The sender walks this list under
 * its own lock while the cache keeps taking writes. Entries are reused in place, and the list
 * grows or shrinks to match the cache's layer count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.TitanMedia.AI
{
    internal class AiLayerDataBuffer
    {
        List<AiLayerData> LayerData = new List<AiLayerData>();

        public int Count {
            get 
            {
                return LayerData.Count;
            }
        }

        public AiLayerData this[int index] {
            get
            { 
                return LayerData[index]; 
            }
        }
                
        public void FillFromCache(AiLayerDataCache cache)
        {
            int index = 0;

            foreach (AiLayerData cachedLayer in cache.LayerData.Values)
            {
                // A new entry is added only when the cache holds more layers than the list. Copy
                // overwrites reused entries, moves the cache entry's Dirty flag across and clears
                // it on the cache side.
                if (index >= Count)
                    LayerData.Add(new AiLayerData());

                // copy the data into the buffer
                LayerData[index].Copy(cachedLayer);
                index++;
            }

            // Surplus entries are dropped from the end; for example, 5 entries and 3 cached layers
            // remove indices 4, then 3.
            while (index < Count)
                this.LayerData.RemoveAt(Count - 1);
        }

        public void Clear()
        {
            this.LayerData.Clear();
        }

        public List<int> RemoveMissingLayers(HashSet<int> layersOnNode)
        {
            List<int> layerDataToRemove = new List<int>();

            int index = 0;
            while (index < Count)
            {
                AiLayerData layerData = LayerData[index];
                // The index advances only when an entry is kept, because RemoveAt shifts the next
                // entry into the current slot. The removed ids are returned so the caller can drop
                // them from the cache.
                if (layersOnNode.Contains(layerData.layerId) == false)
                {
                    layerDataToRemove.Add(layerData.layerId);
                    LayerData.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }

            return layerDataToRemove;
        }
    }
}
