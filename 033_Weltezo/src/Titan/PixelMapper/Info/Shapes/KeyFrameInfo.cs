using System.Collections.Generic;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// A key frame of a key-frame shape: when in the cycle it starts (0 to 1), the cue it takes
    /// its values from, its legend and icon, and the transition into it.
    /// </summary>
    public class KeyFrameInfo : EffectInfoBase
    {
        public const string ItemTypeId = "KeyFrame";

        [MenuProperty("StartTime")]
        private readonly MenuProperty<double> startTime = new MenuProperty<double>(0.0) { Persist = true };

        [MenuProperty("Legend")]
        private readonly MenuProperty<string> legend = new MenuProperty<string>(string.Empty) { Persist = true };

        [MenuProperty("IconId")]
        private readonly MenuProperty<int> iconId = new MenuProperty<int>(default(int)) { Persist = true };

        [MenuProperty("PlaybackId")]
        private readonly MenuProperty<int> playbackId = new MenuProperty<int>(default(int)) { Persist = true };

        [MenuProperty("CueId")]
        private readonly MenuProperty<int> cueId = new MenuProperty<int>(default(int)) { Persist = true };

        private readonly List<KeyFrameTransitionInfo> transition = new List<KeyFrameTransitionInfo>();

        public KeyFrameInfo()
        {
            RegisterChildren("transition", transition);
        }

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        /// <summary>
        /// The path of a key frame of a key-frame shape.
        /// </summary>
        public static EffectPath CreatePath(int keyFrameShapeId, int keyFrameId)
        {
            return new EffectPath().PushHead(KeyFrameShapeInfo.ItemTypeId, keyFrameShapeId).PushHead(ItemTypeId, keyFrameId);
        }

        public MenuProperty<double> StartTimeProperty => startTime;
        public double StartTime
        {
            get => startTime.Value;
            set => startTime.Value = value;
        }

        public string Legend
        {
            get => legend.Value;
            set => legend.Value = value;
        }

        public MenuProperty<int> IconIdProperty => iconId;
        public int IconId
        {
            get => iconId.Value;
            set => iconId.Value = value;
        }

        public int PlaybackId
        {
            get => playbackId.Value;
            set => playbackId.Value = value;
        }

        public int CueId
        {
            get => cueId.Value;
            set => cueId.Value = value;
        }

        /// <summary>
        /// How the shape moves into this key frame; null when it has no transition.
        /// </summary>
        public KeyFrameTransitionInfo Transition
        {
            get { return transition.Count > 0 ? transition[0] : null; }
            set
            {
                transition.Clear();
                if (value != null)
                {
                    AddChild(transition, value);
                }
                else
                {
                    RaiseElementChanged();
                }
            }
        }
    }
}
