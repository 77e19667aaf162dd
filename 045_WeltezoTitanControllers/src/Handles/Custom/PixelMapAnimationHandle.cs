/*
 * Identifies one animation inside a pixel-map element by adding AnimationId to the effect, layer
 * and element ids kept by PixelMapElementHandle.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.GenericUX.ObvolinTaparooViewModels.Handle;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PixelMapAnimationHandle : PixelMapElementHandle
    {
        public new const string XmlNodeName = "PixelMapAnimationHandle";
        private const string handleName = "PixelMapAnimation";

        protected PixelMapAnimationHandle()
        {
        }

        public PixelMapAnimationHandle(int effectId, int layerId, int elementId, int animationId) : base(effectId, layerId, elementId)
        {
            AnimationId = animationId;
        }

        public PixelMapAnimationHandle(PixelMapAnimationHandle handle) : base(handle)
        {
            AnimationId = handle.AnimationId;
        }

        /// <summary>
        /// AnimationId is not set by this constructor and keeps its default of 0 unless a subclass
        /// assigns it.
        /// </summary>
        public PixelMapAnimationHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public override string HandleName => handleName;

        /// <summary>
        /// Each level of the pixel-map hierarchy appends its own name, so this path ends in
        /// ".PixelMapHandle.PixelMapElement.PixelMapAnimation".
        /// </summary>
        protected override string BuildHandlePath()
        {
            return $@"{base.BuildHandlePath()}.{handleName}";
        }

        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        /// <summary>
        /// The other constructors shown set it from their argument or from the copied handle; the
        /// protected setter also lets subclasses assign it.
        /// </summary>
        public int AnimationId { get; protected set; }
    }
}
