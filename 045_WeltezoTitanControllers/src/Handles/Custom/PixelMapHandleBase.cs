/*
 * Root of the pixel-map layer, element and animation handles. The layer id is stored as TitanId
 * and exposed as LayerId, while the effect id is kept in EffectId. Each subclass adds one more id
 * and one more path segment.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.GenericUX.ObvolinTaparooViewModels.Handle;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PixelMapHandleBase : TitanItemHandle<PixelMapHandleBase, StateInfo>
    {
        public new const string XmlNodeName = "PixelMapHandleBase";
        private const string handleName = "PixelMapHandle";
        
        protected PixelMapHandleBase()
        {
        }

        /// <summary>
        /// The effect id comes first, but only the layer id is passed to the base, where it becomes
        /// TitanId.
        /// </summary>
        public PixelMapHandleBase(int effectId, int layerId) : base(layerId)
        {
            EffectId = effectId;
            Group = "Unassigned";
        }

        public PixelMapHandleBase(PixelMapHandleBase handle) : base(handle)
        {
            EffectId = handle.EffectId;
        }

        public PixelMapHandleBase(AcwHandle handle, HandleController controller) : base(handle, controller)
        {
        }

        public override string HandleName => handleName;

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

        public int EffectId { get; protected set; }

        /// <summary>
        /// An alias of TitanId, so changing one changes the other.
        /// </summary>
        public int LayerId
        {
            get
            {
                return TitanId;
            }

            protected set
            {
                TitanId = value;
            }
        }
    }
}
