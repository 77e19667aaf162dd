/*
 * Tracks a motorised fader's level, both as a 0 to 1 float and as a 0 to 255 integer. It also
 * keeps the previous level, a target level and a dirty flag. A lock object is exposed for callers
 * that update it.
 */
using System;
using System.ServiceModel.Channels;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
    /// <summary>
    /// Abstracts out the state details of a motorized output.
    /// </summary>
    public class MotorFaderState
    {
        private float scaledLevel = 0;
        private float lastLevel = 0;
        private float desiredLevel = 0;
        /// <summary>
        /// Starts true, so a new fader is treated as needing an update.
        /// </summary>
        private bool changed = true;
        private object renderLock = new object();

        public MotorFaderState()
        {
        }

        public float ScaledLevel
        {
            get { return scaledLevel; }
            set 
            {
                if (scaledLevel != value)
                {
                    // The previous value is kept only on a real change, so LastLevel is the last
                    // differing level.
                    LastLevel = scaledLevel;
                    scaledLevel = value;
                }
            }
        }

        public int RawFaderLevel
        {
            // The raw value truncates. 0.5 gives 127, and 127 read back gives about 0.498.
            get { return (int)(ScaledLevel * 255f); }
            set { ScaledLevel = ((float)value) / 255f; }
        }

        public float LastLevel
        {
            get
            {
                return lastLevel;
            }
            private set
            {
                lastLevel = value;
            }
        }

        public float DesiredLevel
        {
            get { return desiredLevel; }
            set
            {
                // The write is skipped only when the target already equals the current level and
                // the new value is the same. In every other case Changed is set, even when the
                // value is unchanged.
                if (!((desiredLevel == ScaledLevel) && (value == desiredLevel)))
                {
                    desiredLevel = value;
                    Changed = true;
                }
            }
        }

        public int DesiredLevelRawValue
        {
            get { return (int)(DesiredLevel * 255f); }
        }

        public bool Changed
        {
            get { return changed; }
            set { changed = value; }
        }

        public object RenderLock
        {
            get { return renderLock; }
        }
    }
}
