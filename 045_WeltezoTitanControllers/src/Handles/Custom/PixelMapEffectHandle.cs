/*
 * Identifies a whole pixel-map effect, using the effect id as its TitanId, and puts handles built
 * from an id into the "Unassigned" group.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PixelMapEffectHandle : TitanItemHandle<PixelMapEffectHandle, PixelMapEffectStateInfo>
    {
        public new const string XmlNodeName = "PixelMapEffectHandle";
        private const string handleName = "PixelMapEffect";

        protected PixelMapEffectHandle()
        {
        }

        public PixelMapEffectHandle(int effectId) : base(effectId)
        {
            Group = "Unassigned";
        }

        public PixelMapEffectHandle(PixelMapEffectHandle handle) : base(handle)
        {
        }

        public PixelMapEffectHandle(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public override string HandleName => handleName;

        protected override string BuildHandlePath()
        {
            // Appends ".PixelMapEffect". This class does not derive from PixelMapHandleBase, so
            // its path lacks the ".PixelMapHandle" segment that layer, element and animation
            // handles carry.
            return $@"{base.BuildHandlePath()}.{handleName}";
        }

        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }
    }
}
