using System;
using Weltezo.Acw;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// State for an intensity, rate or speed master, filled from the server's MasterInformation
    /// by the masters controller.
    /// </summary>
    public class MastersStateInfo : StateInfo
    {
        public MastersStateInfo(int masterId, AcwMasterType type, float level, string legend, AcwColour halo, int index, float scale)
        {
            MasterId = masterId;
            Type = type;
            Level = level;
            Legend = legend;
            Halo = halo;
            Index = index;
            Scale = scale;
        }

        /// <summary>
        /// Raised by OnLevelChanged after a level event from the server has been applied.
        /// </summary>
        public event EventHandler LevelChanged;

        public int MasterId { get; set; }

        public AcwMasterType Type { get; set; }

        public int Index { get; set; }

        public string Legend { get; set; }

        public AcwColour Halo { get; set; }

        public float Level { get; set; }

        /// <summary>
        /// The level the local fader shows (the level without a flash on it).
        /// </summary>
        public float FaderLevel { get; set; }

        public float Scale { get; set; }

        public float RateBPM { get; set; }

        public double SpeedMultiplier { get; set; }

        public bool SpeedMultiplierOnFader { get; set; }

        public bool ResetSpeedMultiplierOnTap { get; set; }

        public float SpeedMultiplierFaderLevel { get; set; }

        public float SpeedMultiplierFaderDisplayLevel { get; set; }

        public double SpeedMultiplierScale { get; set; }

        public void OnLevelChanged()
        {
            LevelChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
