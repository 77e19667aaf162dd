/*
 * Turns raw wheel counts into step events and movement events. Producers call ProcessCounts to add
 * counts and record their arrival time. A periodic Pulse drains those counts, fires StepNext or
 * StepPrevious once for each whole StepWidth of movement, and raises Moved with the raw and scaled
 * increment. Each Moved carries the time since the previous Moved, and that time also builds up
 * until the next step event collects it. Counts and timestamps sit behind separate locks, so
 * ProcessCounts and Pulse can run on different threads.
 */
using System;

namespace Weltezo.Titan.Controllers.Console
{
    public class WheelState
    {
        int globalId;
        int stepWidth = 10;
        int stepCounts;
        double onStepAccumlatedTime;

        int counts;
        object countLock = new object();

        double lastSentTime;
        double lastReceivedTime;
        object timeLock = new object();

        public event EventHandler StepNext;
        public event EventHandler StepPrevious;
        public event EventHandler<WheelStateMovedArgs> Moved;

        public WheelState() { }

        /// <summary>
        /// Copies only StepWidth; a null source leaves every default in place.
        /// </summary>
        public WheelState(WheelState source)
        {
            if (source != null)
            {
                StepWidth = source.StepWidth;
            }
        }

        /// <summary>
        /// Divisor used by AccelerateWheel, so 270 counts become 0.5.
        /// </summary>
        public const float MysticalOlieFactor = 540f;

        public int GlobalId
        {
            get { return this.globalId; }
            set { this.globalId = value; }
        }

        public int StepWidth
        {
            get => this.stepWidth;
            set => this.stepWidth = value;
        }

        /// <summary>
        /// Private; Pulse adds to it, and the setter turns whole steps into events.
        /// </summary>
        int StepCounts
        {
            get => this.stepCounts;
            set
            {
                // Integer division truncates toward zero, so the sign only picks the direction.
                // For example, with StepWidth 10, a value of 32 gives 3 StepNext calls and -13
                // gives 1 StepPrevious. A StepWidth of 0 throws DivideByZeroException here.
                int steps = Math.Abs(value / StepWidth);
                while (steps-- > 0)
                {
                    if (value < 0)
                        OnStepPrevious();
                    else
                        OnStepNext();
                }

                // Keeps the leftover with its sign, so 32 leaves 2 and -13 leaves -3 for the next
                // Pulse to build on.
                this.stepCounts = value % StepWidth;
            }
        }

        public int Counts
        {
            get
            {
                lock (countLock)
                    return this.counts;
            }

            set
            {
                lock (countLock)
                    this.counts = value;
            }
        }

        public double LastSentTime
        {
            get
            {
                lock (timeLock)
                    return this.lastSentTime;
            }
            set
            {
                lock (timeLock)
                    this.lastSentTime = value;
            }
        }

        public double LastReceivedTime
        {
            get
            {
                lock (timeLock)
                    return this.lastReceivedTime;
            }
            set
            {
                lock (timeLock)
                    this.lastReceivedTime = value;
            }
        }

        /// <summary>
        /// Hands over the accumulated time and resets it, so when one Pulse fires several steps,
        /// only the first step gets a nonzero TimeDelta.
        /// </summary>
        OnStepArgs GenerateOnStepEventArguments()
        {
            OnStepArgs args = new OnStepArgs();

            lock (timeLock)
            {
                args.TimeDelta = this.onStepAccumlatedTime;
                this.onStepAccumlatedTime = 0;
            }

            return args;
        }

        void OnStepNext()
        {
            if (StepNext != null)
                StepNext(this, GenerateOnStepEventArguments());
        }

        void OnStepPrevious()
        {
            if (StepPrevious != null)
                StepPrevious(this, GenerateOnStepEventArguments());
        }

        void OnMoved(int raw, float accelerated)
        {
            WheelStateMovedArgs args = new WheelStateMovedArgs();

            args.RawIncrement = raw;
            args.AcceleratedIncrement = accelerated;

            lock (timeLock)
            {
                // The properties lock timeLock again inside this block, which works because
                // Monitor locks are re-entrant on the same thread.
                args.TimeDelta = this.LastReceivedTime - this.LastSentTime;
                this.LastSentTime = this.LastReceivedTime;
                this.onStepAccumlatedTime += args.TimeDelta;
            }

            if (this.Moved != null)
                Moved(this, args);
        }

        public void ProcessCounts(int counts, double timeStamp)
        {
            // The outer lock makes the read-add-write atomic, not just each access on its own.
            lock (countLock)
                Counts += counts;

            LastReceivedTime = timeStamp;
        }

        public void Pulse()
        {
            int rawIncrement;

            // Reading and clearing under one lock keeps counts added by ProcessCounts in between
            // from being lost.
            lock (countLock)
            {
                rawIncrement = Counts;
                Counts = 0;
            }

            // Runs before OnMoved, so step events see only time accumulated by earlier Moved
            // events.
            StepCounts += rawIncrement;

            // A zero increment raises no Moved and adds no time.
            if (rawIncrement != 0)
                OnMoved(rawIncrement, AccelerateWheel(rawIncrement));
        }

        float AccelerateWheel(int rawCounts)
        {
            return rawCounts / MysticalOlieFactor;
        }

    }

    /// <summary>
    /// RawIncrement is a float even though OnMoved passes an int count.
    /// </summary>
    public class WheelStateMovedArgs : EventArgs
    {
        float rawIncrement;
        float acceleratedIncrement;
        double timeDelta;

        public float RawIncrement
        {
            get => this.rawIncrement;
            set => this.rawIncrement = value;
        }

        public float AcceleratedIncrement
        {
            get => this.acceleratedIncrement;
            set => this.acceleratedIncrement = value;
        }

        public double TimeDelta
        {
            get => this.timeDelta;
            set => this.timeDelta = value;
        }
    }

    public class OnStepArgs : EventArgs
    {
        double timeDelta;

        public double TimeDelta
        {
            get => this.timeDelta;
            set => this.timeDelta = value;
        }
    }

}
