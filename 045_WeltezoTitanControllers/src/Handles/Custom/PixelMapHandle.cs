/*
 * Three-level handle hierarchy for pixel-map content. The base holds an effect id and a layer id,
 * the element handle adds an element id, and the animation handle adds an animation id. Each level
 * appends its own segment to the path and hides XmlNodeName with its own constant, which
 * VirtualXmlNodeName then returns. For an animation handle the path ends
 * ".PixelMapHandle.PixelMapElement.PixelMapAnimation".
 */
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class PixelMapHandleBase : Controllers.Handles.Handle, ITitanItemHandle, ITitanItemHandle<int>
    {
        public const string XmlNodeName = "PixelMapHandleBase";

        private const string handleName = "PixelMapHandle";

        protected PixelMapHandleBase()
        {
        }

        /// <summary>
        /// TitanId is the layer id, so element and animation handles on the same layer share a
        /// TitanId. New handles start in the "Unassigned" group.
        /// </summary>
        public PixelMapHandleBase(int effectId, int layerId)
        {
            TitanId = layerId;
            EffectId = effectId;
            LayerId = layerId;
            Group = "Unassigned";
        }

        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        /// <summary>
        /// The setters are protected, so after construction only these classes and their subclasses
        /// can change the ids.
        /// </summary>
        public int EffectId { get; protected set; }
        public int LayerId { get; protected set; }

        public int TitanId { get; protected set; }

        /// <summary>
        /// Returns this same instance typed as Handle.
        /// </summary>
        public Handle AsHandle()
        {
            return this;
        }
    }

    public class PixelMapElementHandle : PixelMapHandleBase
    {
        public new const string XmlNodeName = "PixelMapElementHandle";

        private const string handleName = "PixelMapElement";

        protected PixelMapElementHandle()
        {
        }

        /// <summary>
        /// The effect and layer ids go to the base, which also sets TitanId and the group.
        /// </summary>
        public PixelMapElementHandle(int effectId, int layerId, int elementId) : base(effectId, layerId)
        {
            ElementId = elementId;
        }

        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        public int ElementId { get; protected set; }
    }

    public class PixelMapAnimationHandle : PixelMapElementHandle
    {
        public new const string XmlNodeName = "PixelMapAnimationHandle";

        private const string handleName = "PixelMapAnimation";

        protected PixelMapAnimationHandle()
        {
        }

        /// <summary>
        /// Chains through the element constructor, so all four ids are set and the group is
        /// "Unassigned".
        /// </summary>
        public PixelMapAnimationHandle(int effectId, int layerId, int elementId, int animationId) : base(effectId, layerId, elementId)
        {
            AnimationId = animationId;
        }

        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        public override string VirtualXmlNodeName
        {
            get { return XmlNodeName; }
        }

        public int AnimationId { get; protected set; }
    }
}
