namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// A visual laid over a whole effect rather than over one of its elements; an effect holds at
    /// most one of each kind among its animations.
    /// </summary>
    public abstract class EffectVisualInfo : AnimationInfo
    {
    }

    /// <summary>
    /// Shows a video over the effect; the effect editor then lists it as the effect's only child.
    /// </summary>
    public class VideoOverlayVisualEffect : EffectVisualInfo
    {
        public const string ItemTypeId = "VideoOverlay";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }
}
