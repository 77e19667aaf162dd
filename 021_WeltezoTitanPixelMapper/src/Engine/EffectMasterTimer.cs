using System;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.PixelMapper.Engine
{
    /// <summary>
    /// The root clock. Its BPM sets the rate factor, and each frame is driven either by wall time
    /// or by a supplied elapsed time.
    /// </summary>
    public class EffectMasterTimer : EffectTimer
    {
        private double bpm;
        public const double MinCycleTimeInSeconds = 0.02;
        public const double MaxCycleBPM = 3000.0;

        private TimeSpan cycleLength;


        public EffectMasterTimer() : base()
        {
            Reset();
        }

        public override void Reset()
        {
            base.Reset();

            TotalElapsedTime = TimeSpan.Zero;
            FrameTime = DateTime.UtcNow;
            DeltaTime = TimeSpan.Zero;

            // The default is 12 BPM, which gives a rate factor of 0.2.
            BPM = 12;

            CycleProgress = 0.0 ;

            CycleLength = TimeSpan.FromSeconds(1.0);
            RandomGenerator = new EffectRandom(1);
        }

        public override TimeSpan MasterLifeTime
        {
            get
            {
                return this.LifeTime;
            }
        }

        protected DateTime FrameTime { get; set; }

        public double BPM
        {
            get
            {
                return bpm;
            }

            set
            {
                if (bpm != value)
                {
                    // Values at or above MaxCycleBPM are held at 3000. Lower values, including
                    // zero or negative ones, pass through unchanged.
                    if (value < MaxCycleBPM)
                    {
                        bpm = value;
                    }
                    else
                    {
                        bpm = MaxCycleBPM;
                    }
                    // Beats per minute become beats per second. For example 120 BPM gives a
                    // RateFactor of 2.
                    this.RateFactor = this.bpm / 60.0;
                }
            }
        }

        public override TimeSpan CycleLength
        {
            get
            {
                return cycleLength;
            }
            set
            {
                if (cycleLength != value)
                {
                    cycleLength = value;
                    // Update the derivative properties of cycle length...
                    SetThisCycleLength();
                }
            }
        }

        public override EffectRandom RandomGenerator
        {
            get;
            set;
        }

        /// <summary>
        /// Uses wall clock time. The first call after Reset measures from the FrameTime that Reset
        /// set.
        /// </summary>
        internal void MarkFrame()
        {
            // Presently, create time from our own clock reference
            // should use a map instance reference instead and then
            // once all synchronized, can use a higher precision when
            // we move to the tigher frame sync method...
            DateTime lastFrameTime = this.FrameTime;
            this.FrameTime = DateTime.UtcNow;
            TimeSpan frameTime = this.FrameTime - lastFrameTime;
            RunTimer(frameTime);
        }

        public TimeSpan TotalElapsedTime { get; set; }

        /// <summary>
        /// frameTime is a total elapsed time, not a delta; the delta is worked out from the
        /// previous total. A smaller total gives a negative delta.
        /// </summary>
        internal void MarkFrame(TimeSpan frameTime)
        {
            // Save the last frame time...
            TimeSpan lastFrameTime = this.TotalElapsedTime;
            this.TotalElapsedTime = frameTime;

            // Compute the delta...
            TimeSpan deltaTime = this.TotalElapsedTime - lastFrameTime;

            // update the effect engine, and all the children
            RunTimer(deltaTime);
        }
    }
}
