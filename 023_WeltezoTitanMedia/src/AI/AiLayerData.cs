using Weltezo.Acw.Dfe.FadeProcessing;
using Weltezo.Titan;

namespace Weltezo.TitanMedia.AI
{
    internal class AiLayerData
    {
        /// <summary>
        /// Each layer holds 100 control bytes; a control offset outside 0 to 99 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static readonly int ControlCount = 100;

        public byte[] data = new byte[AiLayerData.ControlCount];
        public int layerId;
        public int surfaceIndex;
        public int layerIndex;

        public bool Dirty { get; set; }

        public void SetValue(int controlOffset, byte value)
        {
            this.data[controlOffset] = value;
            // Any write marks the layer dirty, even one that leaves the value unchanged.
            this.Dirty = true;
        }

        /// <summary>
        /// Copy the contents of the source, currently used to push the self
        /// standing buffer into the circular buffer for quick usage.
        /// </summary>
        /// <param name="source"></param>
        public void Copy(AiLayerData source)
        {
            for (int i = 0; i < ControlCount; i++)
                this.data[i] = source.data[i];

            this.layerId = source.layerId;
            this.surfaceIndex = source.surfaceIndex;
            this.layerIndex = source.layerIndex;

            // Takes over the source's dirty flag and clears it, so a change counts as pending in
            // only one place.
            this.Dirty = source.Dirty;
            source.Dirty = false;
        }
    }
}
