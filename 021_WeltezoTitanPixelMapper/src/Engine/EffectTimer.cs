using System;
using System.Collections.Generic;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.PixelMapper.Engine
{
    /// <summary>
    /// A clock of the engine tree. Each frame the master runs with the elapsed time; every timer
    /// scales the time it is given by its RateFactor, counts its cycles (of CycleLength, varied per
    /// cycle by RateRandomFactor), raises ClockTick and CycleEnded, and runs its child timers with
    /// its scaled time. After RunCycles cycles (0: none) the FillBehaviour applies: Freeze holds
    /// the timer and its children, StopGenerator stops generators below it, Kill marks it killed.
    /// </summary>
    public class EffectTimer : IDisposable
    {
        private readonly EffectTimer master;
        private readonly List<EffectTimer> children = new List<EffectTimer>();
        private TimeSpan cycleLength = TimeSpan.FromSeconds(1.0);
        private TimeSpan thisCycleLength = TimeSpan.FromSeconds(1.0);
        private TimeSpan cycleStart;
        private int cyclesCompleted;
        private bool frozen;
        private bool generatorStopped;
        private bool killed;

        public EffectTimer()
        {
            RateFactor = 1.0;
        }

        /// <summary>
        /// A timer run by the given master.
        /// </summary>
        public EffectTimer(EffectTimer masterClock)
            : this()
        {
            master = masterClock;
            master.children.Add(this);
        }

        /// <summary>
        /// The engine object this timer drives.
        /// </summary>
        public object Owner { get; set; }

        public TimeSpan LifeTime { get; protected set; }

        public TimeSpan DeltaTime { get; protected set; }

        /// <summary>
        /// How far through the current cycle the timer is, 0 to 1.
        /// </summary>
        public double CycleProgress { get; protected set; }

        public double RateFactor { get; set; }

        /// <summary>
        /// 0 to 1: how far the length of each cycle may stray (1: from half to twice).
        /// </summary>
        public double RateRandomFactor { get; set; }

        public EffectFillBehaviour FillBehaviour { get; set; }

        public double RunCycles { get; set; }

        public bool IsKilled
        {
            get { return killed || (master != null && master.IsKilled); }
        }

        public bool IsGeneratorStopped
        {
            get { return generatorStopped || (master != null && master.IsGeneratorStopped); }
        }

        public virtual TimeSpan MasterLifeTime
        {
            get { return master != null ? master.MasterLifeTime : LifeTime; }
        }

        public virtual TimeSpan CycleLength
        {
            get { return cycleLength; }
            set
            {
                if (cycleLength != value)
                {
                    cycleLength = value;
                    SetThisCycleLength();
                }
            }
        }

        /// <summary>
        /// The random generator of the master timer.
        /// </summary>
        public virtual EffectRandom RandomGenerator
        {
            get { return master != null ? master.RandomGenerator : null; }
            set
            {
                if (master != null)
                {
                    master.RandomGenerator = value;
                }
            }
        }

        public event EventHandler<EffectTimeDeltaEventArgs> ClockTick;

        /// <summary>
        /// Raised as each cycle ends, with the time already run into the next.
        /// </summary>
        public event EventHandler<EffectTimeDeltaEventArgs> CycleEnded;

        public virtual void Reset()
        {
            LifeTime = TimeSpan.Zero;
            DeltaTime = TimeSpan.Zero;
            CycleProgress = 0;
            cycleStart = TimeSpan.Zero;
            cyclesCompleted = 0;
            frozen = generatorStopped = killed = false;
            SetThisCycleLength();
        }

        public void SeedRandom(int seed)
        {
            RandomGenerator = new EffectRandom(seed);
        }

        /// <summary>
        /// A repeatable random number from -1 to 1 for the use and user at the master's time.
        /// </summary>
        public double RandomPositiveNegativeFactor(RandomnessUse randomnessUse, int userId)
        {
            EffectRandom random = RandomGenerator;
            return random != null ? random.GetDeterministicRandom(MasterLifeTime, randomnessUse, userId) : 0d;
        }

        /// <summary>
        /// Turns a factor of -1 to 1 into a rate multiplier of 0.5 to 2 (0 gives 1).
        /// </summary>
        public static double TimeMultipler(double factor)
        {
            return Math.Pow(2d, factor);
        }

        /// <summary>
        /// Works out the length of the current cycle from CycleLength and the random rate.
        /// </summary>
        protected void SetThisCycleLength()
        {
            double multiplier = RateRandomFactor == 0d ? 1d : TimeMultipler(RandomPositiveNegativeFactor(RandomnessUse.AnimationSpeedRandomness, cyclesCompleted) * RateRandomFactor);
            thisCycleLength = TimeSpan.FromTicks((long)(CycleLength.Ticks * multiplier));
            CycleProgress = thisCycleLength.Ticks > 0 ? (double)(LifeTime - cycleStart).Ticks / thisCycleLength.Ticks : 0d;
        }

        /// <summary>
        /// Runs the timer, and then its children, on by the given time.
        /// </summary>
        public void RunTimer(TimeSpan frameTime)
        {
            TimeSpan lastLifeTime = LifeTime;
            LifeTime += frozen ? TimeSpan.Zero : TimeSpan.FromTicks((long)(frameTime.Ticks * RateFactor));

            while (!frozen && thisCycleLength.Ticks > 0 && LifeTime - cycleStart >= thisCycleLength)
            {
                cycleStart += thisCycleLength;
                cyclesCompleted++;
                if (RunCycles > 0 && cyclesCompleted >= RunCycles)
                {
                    EndRun();
                }
                if (!frozen)
                {
                    SetThisCycleLength();
                    CycleEnded?.Invoke(this, new EffectTimeDeltaEventArgs(LifeTime - cycleStart));
                }
            }
            if (!frozen)
            {
                CycleProgress = thisCycleLength.Ticks > 0 ? (double)(LifeTime - cycleStart).Ticks / thisCycleLength.Ticks : 0d;
            }
            // A timer that froze in this run passes on only the time up to the freeze.
            DeltaTime = LifeTime - lastLifeTime;

            ClockTick?.Invoke(this, new EffectTimeDeltaEventArgs(DeltaTime));

            // A copy: a tick may destroy elements, whose timers leave this list.
            foreach (EffectTimer child in children.ToArray())
            {
                if (child.master == this && children.Contains(child))
                {
                    child.RunTimer(DeltaTime);
                }
            }
        }

        private void EndRun()
        {
            switch (FillBehaviour)
            {
                case EffectFillBehaviour.Freeze:
                    frozen = true;
                    LifeTime = cycleStart;
                    CycleProgress = 1d;
                    break;
                case EffectFillBehaviour.StopGenerator:
                    generatorStopped = true;
                    break;
                case EffectFillBehaviour.Kill:
                    killed = true;
                    break;
            }
        }

        /// <summary>
        /// Leaves the master, which runs this timer no more.
        /// </summary>
        public virtual void Dispose()
        {
            if (master != null)
            {
                master.children.Remove(this);
            }
        }
    }

    public class EffectTimeDeltaEventArgs : EventArgs
    {
        public EffectTimeDeltaEventArgs(TimeSpan timeDelta)
        {
            TimeDelta = timeDelta;
        }

        public TimeSpan TimeDelta { get; private set; }
    }
}
