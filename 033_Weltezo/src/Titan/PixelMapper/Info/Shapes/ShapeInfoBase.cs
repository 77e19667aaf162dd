using System;
using Weltezo.Menus;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// A shape of the shape library (an effect that moves attributes over fixtures): its legend,
    /// display name, whether it is off, absolute, the playback (type and id) that runs it and
    /// whether it is held in a programmer.
    /// PropertyBehaviourChanged tells that how its properties behave (which are tagged into the
    /// programmer) has changed.
    /// </summary>
    public abstract class ShapeInfoBase : EffectInfoBase
    {
        [MenuProperty("Legend")]
        protected readonly MenuProperty<string> legend = new MenuProperty<string>(string.Empty) { Persist = true };

        [MenuProperty("DisplayName")]
        protected readonly MenuProperty<string> displayName = new MenuProperty<string>(string.Empty) { Persist = true };

        [MenuProperty("IsOff")]
        protected readonly MenuProperty<bool> isOff = new MenuProperty<bool>(false) { Persist = true };

        [MenuProperty("IsAbsolute")]
        protected readonly MenuProperty<bool> isAbsolute = new MenuProperty<bool>(false) { Persist = true };

        [MenuProperty("PlaybackType")]
        protected readonly MenuProperty<AcwPlaybackType> playbackType = new MenuProperty<AcwPlaybackType>(default(AcwPlaybackType)) { Persist = true };

        [MenuProperty("PlaybackId")]
        protected readonly MenuProperty<int> playbackId = new MenuProperty<int>(default(int)) { Persist = true };

        private bool inProgrammer;

        public event EventHandler PropertyBehaviourChanged;

        protected void RaisePropertyBehaviourChanged()
        {
            PropertyBehaviourChanged?.Invoke(this, EventArgs.Empty);
        }

        public string Legend
        {
            get => legend.Value;
            set => legend.Value = value;
        }

        public override string DisplayName
        {
            get => displayName.Value;
        }

        public bool IsOff
        {
            get => isOff.Value;
            set => isOff.Value = value;
        }

        public bool IsAbsolute
        {
            get => isAbsolute.Value;
            set => isAbsolute.Value = value;
        }

        public AcwPlaybackType PlaybackType
        {
            get => playbackType.Value;
            set => playbackType.Value = value;
        }

        public int PlaybackId
        {
            get => playbackId.Value;
            set => playbackId.Value = value;
        }

        public bool InProgrammer
        {
            get { return inProgrammer; }
            set
            {
                if (inProgrammer != value)
                {
                    inProgrammer = value;
                    RaisePropertyBehaviourChanged();
                }
            }
        }
    }
}
