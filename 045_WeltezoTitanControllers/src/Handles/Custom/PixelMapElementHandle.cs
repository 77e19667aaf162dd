/*
 * Identifies one element inside a pixel-map layer by adding ElementId to the effect and layer ids
 * of PixelMapHandleBase; PixelMapAnimationHandle builds on it in turn.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.GenericUX.ObvolinTaparooViewModels.Handle;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PixelMapElementHandle : PixelMapHandleBase
    {
        public new const string XmlNodeName = "PixelMapElementHandle";
        private const string handleName = "PixelMapElement";
        
        protected PixelMapElementHandle()
        {
        }

        public PixelMapElementHandle(int effectId, int layerId, int elementId) : base(effectId, layerId)
        {
            ElementId = elementId;
        }

        public PixelMapElementHandle(PixelMapElementHandle handle) : base(handle)
        {
            ElementId = handle.ElementId;
        }

        /// <summary>
        /// This constructor leaves ElementId at 0.
        /// </summary>
        public PixelMapElementHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public override string HandleName => handleName;

        /// <summary>
        /// Appends ".PixelMapElement" after the base's ".PixelMapHandle", and subclasses append
        /// their own segment after this one.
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
        /// Set by the id and copy constructors here; the protected setter also lets subclasses
        /// assign it.
        /// </summary>
        public int ElementId { get; protected set; }
    }
}
