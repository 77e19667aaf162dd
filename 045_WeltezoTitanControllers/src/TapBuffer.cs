/*
 * Estimates tempo from a rolling window of tap times. Each tap after the first averages the
 * intervals between buffered taps into a rounded BPM and a sync time, and raises MetricsChanged
 * when either value changes. A gap longer than the timeout clears the buffer, so the next tap
 * starts a new sequence. Tap and Timeout share stateLock.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class TapBuffer : IDisposable
    {
        private enum BufferState
        {
            Idle,
            FirstTap,
            Tapping
        }

        /// <summary>
        /// Tap times, oldest first, holding at most Length entries after each add.
        /// </summary>
        private readonly Queue<DateTime> taps = new Queue<DateTime>();
        private readonly object stateLock = new object();

        public TapBuffer()
        {
            // A window of 4 taps gives up to 3 intervals to average.
            this.Length = 4;
            this.State = BufferState.Idle;
        }

        /// <summary>
        /// Clears any taps and seeds BPM. The first calculated BPM raises MetricsChanged only if it
        /// differs from this seed.
        /// </summary>
        public void Init(double bpm)
        {
            this.Timeout();
            this.BPM = bpm;
        }

        public int Length { get; set; }
        private BufferState State { get; set; }
        public double BPM { get; private set; }
        public DateTime SyncTime { get; private set; }

        public bool Tap(DateTime tapTime)
        {
            bool metricsChanged = false;
            lock (this.stateLock)
            {
                // The gap is checked before adding, so a late tap becomes the first tap of a new
                // sequence.
                if (this.taps.Count > 0 &&
                    tapTime - this.taps.Last() > this.GetTimeoutTime())
                {
                    this.Timeout();
                }

                switch (this.State)
                {
                    case BufferState.Idle:
                        // A single tap cannot give an interval, so the first tap never reports a
                        // change.
                        this.AddTap(tapTime);
                        this.State = BufferState.FirstTap;
                        break;
                    case BufferState.FirstTap:
                    case BufferState.Tapping:
                        metricsChanged = this.AddTap(tapTime);
                        this.State = BufferState.Tapping;
                        break;
                }
            }

            // Listeners run outside the lock.
            if (metricsChanged && this.MetricsChanged != null)
            {
                this.MetricsChanged(this, EventArgs.Empty);
            }

            return metricsChanged;
        }

        public event EventHandler MetricsChanged;

        private TimeSpan GetTimeoutTime()
        {
            // With fewer than two taps, or a BPM below 12, the timeout is 5 seconds. Otherwise it
            // is two beats, so 120 BPM gives 1 second.
            if (this.taps.Count < 2 || this.BPM < 12.0)
            {
                return TimeSpan.FromSeconds(5.0);
            }

            return TimeSpan.FromSeconds(120.0 / this.BPM);
        }

        private bool AddTap(DateTime tapTime)
        {
            // A loop rather than a single dequeue, so the queue is trimmed fully if Length has
            // been lowered.
            while (this.taps.Count >= this.Length)
            {
                this.taps.Dequeue();
            }

            this.taps.Enqueue(tapTime);

            return this.Calculate();
        }

        private bool Calculate()
        {
            if (this.taps.Count < 2)
            {
                return false;
            }

            bool metricsChanged = false;

            List<TimeSpan> intervalBuffer = new List<TimeSpan>(this.taps.Count - 1);
            
            DateTime? lastTap = null;
            foreach (DateTime currentTap in this.taps)
            {
                if (lastTap.HasValue)
                {
                    intervalBuffer.Add(currentTap - lastTap.Value);
                }

                lastTap = currentTap;
            }

            // Taps at 0, 500, 1000 and 1500 ms give three 500 ms intervals, so 60 / 0.5 = 120 BPM,
            // rounded to a whole number.
            TimeSpan intervalAverage = TimeSpan.FromMilliseconds(intervalBuffer.Average(i => i.TotalMilliseconds));
            double newBpm = Math.Round(60.0 / intervalAverage.TotalSeconds);
            if (newBpm != this.BPM)
            {
                metricsChanged = true;
                this.BPM = newBpm;
            }

            // The mean tap time plus (n - 1) / 2 average intervals. For taps at 0, 500, 1000 and
            // 1500 ms this is 750 + 1.5 × 500 = 1500, the latest tap on an evenly spaced fit.
            DateTime newSyncTime = new DateTime((long)((double)this.taps.Sum(t => t.Ticks) / (double)this.taps.Count + ((this.taps.Count - 1.0) / 2.0) * intervalAverage.Ticks));
            if (newSyncTime != this.SyncTime)
            {
                metricsChanged = true;
                this.SyncTime = newSyncTime;
            }

            return metricsChanged;
        }

        /// <summary>
        /// Takes the lock again when called from Tap, which the reentrant lock allows.
        /// </summary>
        private void Timeout()
        {
            lock (this.stateLock)
            {
                this.taps.Clear();
                this.State = BufferState.Idle;
            }
        }

        public void Dispose()
        {
            this.Timeout();
        }
    }
}
