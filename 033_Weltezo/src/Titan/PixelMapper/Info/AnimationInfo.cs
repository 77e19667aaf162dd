namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// An animation of an element or of a whole effect.
    /// </summary>
    public class AnimationInfo : EffectInfoBase
    {
        public const string ItemTypeId = "Animation";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }
}
