/*
 * Base state for one panel LED: on/off, intensity, flash level and flash state, plus a shared
 * clock that every instance reads for animation. InitialiseLevels fills a sine table once, and
 * SetAnimateLevelsForNow then derives the current pulse and flash levels from the wall-clock
 * millisecond. Level returns the subclass's AnimateLevel while the state is not Static and
 * StaticLevel otherwise. Setters mark Changed. Leaving Static adds the LED to a shared list, and
 * reaching Static removes it, under a shared lock.
 */
using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Console.PanelHardware;

namespace Weltezo.Titan.Controllers.Console
{
    public abstract class LedState : ILedState
    {
        public enum FlashLevels { Brightest, Brighter, Bright, Dim, Dimmmer, Dimmest, Off };

        public enum FlashStates { Static, Flashing, ShortOffFlashing, Pulsing, Decaying, PulseOnce };

        public abstract int AnimateLevel { get; }

        public abstract int StaticLevel { get; }

        protected static int pulseLevelNow;

        /// <summary>
        /// 1001 entries, so any Millisecond value from 0 to 999 is a valid index.
        /// </summary>
        static int[] pulseLevels = new int[1001];

        protected static int flashLevelNow;

        protected static int shortOffFlashLevelNow;

        private FlashLevels flashLevel = FlashLevels.Bright;

        protected const int LedFullLevel = 255;

        protected static int MillisecondNow;

        bool on;

        float intensity;

        protected FlashStates state;

        protected int animateLevel;

        bool changed = true;
        
        object renderLock = new object();

        /// <summary>
        /// Shared across all instances; holds every LED whose state is not Static, and is modified
        /// only under AnimateListLock.
        /// </summary>
        static Wintellect.PowerCollections.BigList<ILedState> animatedLeds = new Wintellect.PowerCollections.BigList<ILedState>();
        static object animateListLock = new object();

        public LedState(PanelItem output)
        {
            Item = output;
        }

        public static void InitialiseLevels()
        {
            for (int i = 0; i < pulseLevels.Length; i++)
            {
                // The argument is i/(π·50), about i/157.08. For example, i=0 gives 127, i=247
                // gives about π/2 and so 255, and i=1000 gives about 138, just over one full
                // cycle.
                pulseLevels[i] = (int)(((Math.Sin(i / (Math.PI * 50)) + 1) * 127.5));
            }
        }

        public static void SetAnimateLevelsForNow()
        {
            // Millisecond runs 0–999, so every animation repeats once a second. Without
            // InitialiseLevels the pulse level reads 0.
            MillisecondNow = DateTime.Now.Millisecond;
            pulseLevelNow = pulseLevels[MillisecondNow];
            // Full on for 0–500 ms and off for 501–999. The short-off flash is dark only for
            // 851–999.
            flashLevelNow = MillisecondNow > 500 ? 0 : LedFullLevel;
            shortOffFlashLevelNow = MillisecondNow > 850 ? 0 : LedFullLevel;
        }

        public bool On
        {
            get { return on; }
            set 
            { 
                if (on != value)
                {
                    on = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Sets the value without marking Changed.
        /// </summary>
        public void SetOnStateDeferUpdate(bool state)
        {
            on = state;
        }

        public float Intensity
        {
            get { return intensity; }
            set 
            { 
                // The range check runs only when the value differs from the current one.
                if (intensity != value) 
                {
                    if (value < 0 || value > 1)
                        throw new ArgumentOutOfRangeException("LED intensity must be zero to 1.");
                    intensity = value;
                    OnChanged();
                }
            }
        }

        public virtual FlashStates State
        {
            get { return state; }
            set 
            {
                if (state != value)
                {
                    // Pulsing to Static becomes Decaying, so the LED stays animated and in the
                    // shared list. Moving between two non-static states neither adds nor removes
                    // it.
                    bool wasStatic = state == FlashStates.Static;
                    if (state == FlashStates.Pulsing && value == FlashStates.Static)
                    { state = FlashStates.Decaying; }
                    else
                    {
                        state = value;
                    }
                    OnChanged();

                    if (wasStatic)
                        lock (AnimateListLock) { AnimatedLeds.Add(this); }
                    else if (state == FlashStates.Static)
                        lock (AnimateListLock) { AnimatedLeds.Remove(this); }
                }
            }
        }

        public FlashLevels FlashLevel
        {
            get { return flashLevel; }
            // Does not mark Changed.
            set { flashLevel = value; }
        }

        public bool Animated
        {
            get { return this.State != FlashStates.Static; }
        }

        public static ICollection<ILedState> AnimatedLeds
        {
            get { return animatedLeds; }
        }

        public static Object AnimateListLock
        {
            get { return animateListLock; }
        }

        public bool Changed
        {
            // Starts true, so a new LED reads as changed before any setter runs.
            get { return changed; }
            set { changed = value; }
        }

        public int Level
        {
            get
            {
                if (Animated)
                    return this.AnimateLevel;
                else
                    return this.StaticLevel;
            }
        }

        public void OnChanged()
        {
            this.Changed = true;
        }

        public object RenderLock
        {
            get { return renderLock; }
        }

        public PanelItem Item { get; set; }
    }
}
