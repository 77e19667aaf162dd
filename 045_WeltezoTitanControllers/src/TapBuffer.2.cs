/*
 * Estimates tempo from tap times. TapBuffer keeps the most recent Length taps (4 by default) in a
 * queue. It computes BPM as the rounded average gap converted to beats per minute, plus a sync
 * time, and raises MetricsChanged when either value changes. A gap longer than the timeout clears
 * the taps, so the next tap starts a new sequence. TapBufferDictionary keeps one buffer per key,
 * created on first Add with a callback that receives the key, BPM and sync time, and passes taps
 * through to that buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.General.Utilities.Extensions;

namespace Weltezo.Titan.Controllers
{
    internal class TapBuffer : IDisposable
    {
        #region Constructors

        public TapBuffer()
        {
            this.Length = 4;
            this.State = BufferState.Idle;
        }

        /// <summary>
        /// The starting BPM matters only as the value the first calculation is compared against.
        /// Until two taps exist, the timeout is a fixed 5 seconds.
        /// </summary>
        public void Init(double bpm)
        {
            this.Timeout();
            this.BPM = bpm;

        }
        #endregion

        #region Properties
        public int Length
        {
            get;
            set;
        }

        enum BufferState
        {
            Idle, FirstTap, Tapping
        }
        private BufferState State
        {
            get;
            set;
        }

        public double BPM
        {
            get;
            private set;
        }

        public DateTime SyncTime
        {
            get;
            private set;
        }
        #endregion




        public bool Tap(DateTime tapTime)
        {
            var result = false;
            // The lock covers the queue and the state. The event is raised after the lock is
            // released, so handlers do not run while it is held.
            lock (this.stateLock)
            {
                // Example: at 120 BPM the timeout is 1 second, so a tap 1.5 seconds after the
                // previous one restarts the sequence.
                if (taps.Count > 0 && tapTime - taps.Last() > this.GetTimeoutTime())
                {//if the time between last tap is too long, clear all the taps as if this is the first tap of a new bpm tap sequence
                    this.Timeout();
                }
                switch (this.State)
                {
                    case BufferState.Idle:
                        // With one tap, Calculate returns false, so the result is not needed here.
                        this.AddTap(tapTime);
                        this.State = BufferState.FirstTap;
                        break;
                    case BufferState.FirstTap:
                    case BufferState.Tapping:
                        result = AddTap(tapTime);
                        this.State = BufferState.Tapping;
                        break;
                }
            }
            if (result && this.MetricsChanged != null)
            {
                this.MetricsChanged(this, EventArgs.Empty);
            }
            return result;
        }

        #region Events

        public event EventHandler MetricsChanged;
        #endregion

        private TimeSpan GetTimeoutTime()
        {
            if (taps.Count < 2 || this.BPM < 12)
            {
                return TimeSpan.FromSeconds(5);
            }
            // Allows two beats' worth of time between taps. Below 12 BPM this would exceed 10
            // seconds, so the 5-second limit applies instead.
            return TimeSpan.FromSeconds(120 / this.BPM);
        }

        #region Calculations
        private bool AddTap(DateTime tapTime)
        {
            // Trims the queue so that it holds at most Length taps after the new one is added.
            // This also handles Length having been lowered.
            while (taps.Count >= this.Length)
            {
                taps.Dequeue();
            }
            taps.Enqueue(tapTime);
            return this.Calculate();
        }
        private Queue<DateTime> taps = new Queue<DateTime>();

        /// <summary>
        /// Calculates the BPM and Sync time. sets them on the class
        /// </summary>
        private bool Calculate()
        {
            if (taps.Count < 2)
            {//One gap is not enough for a good BPM calc
                return false;
            }

            bool settingsChanged = false;

            var gaps = new List<TimeSpan>(taps.Count - 1);
            DateTime? last = null;
            foreach (var tap in taps)
            {
                if (last.HasValue)
                {
                    gaps.Add(tap - last.Value);
                }
                last = tap;
            }

            //the bpm is estimated based on the average of the gaps between taps
            var averageGap = TimeSpan.FromMilliseconds(gaps.Average(i => i.TotalMilliseconds));
            // Example: taps at 0, 500, 1000 and 1500 ms give three 500 ms gaps, an average of 0.5
            // s, and 60 / 0.5 = 120 BPM.
            var bpm = Math.Round(60 / (averageGap.TotalSeconds));

            if (bpm != this.BPM)
            {
                settingsChanged = true;
                this.BPM = bpm;
            }

            //the fundamental sync is the average of the taps, and no matter which measure/beat you wish to align to, that will still be the syncBase, because your measurement will be offset from the averageTaptime by a multiple of the averageGap (see below for offset calcs)
            var averageTapTime = new DateTime(
                (long)(taps.Sum(t => t.Ticks) / (double)taps.Count + ((taps.Count - 1) / 2.0) * averageGap.Ticks)
            );

            // The sync is the mean tap time plus (count - 1) / 2 average gaps. For the taps above,
            // 750 ms + 1.5 × 500 ms = 1500 ms, which is the last tap, as it is for any evenly
            // spaced taps.
            if (averageTapTime != this.SyncTime)
            {
                settingsChanged = true;
                this.SyncTime = averageTapTime;
            }
            return settingsChanged;
        }
        #endregion

        /// <summary>
        /// Clears the taps and returns to Idle. Taking the lock again here is allowed because the
        /// lock is re-entrant.
        /// </summary>
        private void Timeout()
        {
            lock (this.stateLock)
            {
                this.taps.Clear();
                this.State = BufferState.Idle;
            }
        }

        private object stateLock = new object();

        #region IDisposable Members

        public void Dispose()
        {
            this.Timeout();
        }

        #endregion
    }

    internal class TapBufferDictionary<T> : IDisposable
    {
        #region Dictionary methods
        public bool Contains(T key)
        {
            return buffers.ContainsKey(key);
        }
        #endregion

        private Dictionary<T, TapBuffer> buffers = new Dictionary<T, TapBuffer>();

        /// <summary>
        /// A key that is already present keeps its first buffer, starting BPM and callback. Later
        /// Adds for that key change nothing.
        /// </summary>
        public void Add(T handle, double currentBpm, Action<T, double, DateTime> callback)
        {
            TapBuffer buffer;
            if (!this.buffers.TryGetValue(handle, out buffer))
            {
                buffer = new TapBuffer();
                buffer.Init(currentBpm);
                // The callback reads the buffer's values when the event fires, so it always
                // reports the newest BPM and sync time.
                buffer.MetricsChanged += (o, e) => callback(handle, buffer.BPM, buffer.SyncTime);
                this.buffers[handle] = buffer;
            }
        }

        public void Tap(T handle, DateTime tapTime)
        {
            // The key must have been added first, or the dictionary lookup throws
            // KeyNotFoundException.
            this.buffers[handle].Tap(tapTime);
        }

        /// <summary>
        /// Clears each buffer's taps, then drops every buffer, so the keys must be added again
        /// before they can be tapped.
        /// </summary>
        public void Reset()
        {
            foreach (var buffer in buffers.Values)
            {
                buffer.Dispose();
            }
            this.buffers.Clear();
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Reset();
        }

        #endregion
    }
}
