using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// An element of a layer (what is drawn), with the animations that run on it.
    /// </summary>
    public class ElementInfo : EffectInfoBase
    {
        public const string ItemTypeId = "Element";

        public ElementInfo()
        {
            RegisterChildren("animations", Animations);
        }

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public IList<AnimationInfo> Animations { get; } = new List<AnimationInfo>();

        public void AddAnimation(AnimationInfo animation)
        {
            AddChild(Animations, animation);
        }

        /// <summary>
        /// Removes the animation with this id; false when the element has none.
        /// </summary>
        public bool DeleteAnimation(int animationId)
        {
            var animation = Animations.FirstOrDefault(a => a.Id == animationId);
            return animation != null && RemoveChild(Animations, animation);
        }
    }
}
