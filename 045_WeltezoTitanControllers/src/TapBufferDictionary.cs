/*
 * Keeps one TapBuffer per key, created on the first Add with a starting BPM. Each buffer's metric
 * changes are forwarded to the callback given at creation, along with the key, BPM and sync time.
 * Adding an existing key keeps the old buffer and its callback. Tap needs an earlier Add for the
 * key, or the indexer throws KeyNotFoundException.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;

    internal class TapBufferDictionary<T> : IDisposable
    {
        private Dictionary<T, TapBuffer> buffers = new Dictionary<T, TapBuffer>();

        public bool Contains(T key)
        {
            return this.buffers.ContainsKey(key);
        }

        public void Add(T handle, double currentBpm, Action<T, double, DateTime> callback)
        {
            TapBuffer buffer;
            if (!this.buffers.TryGetValue(handle, out buffer))
            {
                buffer = new TapBuffer();
                buffer.Init(currentBpm);
                // The closure captures this key and buffer, so each callback reports only its own
                // buffer's values.
                buffer.MetricsChanged += (o, e) =>
                    {
                        callback(handle, buffer.BPM, buffer.SyncTime);
                    };

                this.buffers[handle] = buffer;
            }
        }

        public void Tap(T handle, DateTime tapTime)
        {
            this.buffers[handle].Tap(tapTime);
        }

        public void Reset()
        {
            // Each buffer is cleared before the map is emptied. The next Add for any key then
            // creates a fresh buffer.
            foreach (TapBuffer b in this.buffers.Values)
            {
                b.Dispose();
            }

            this.buffers.Clear();
        }

        public void Dispose()
        {
            this.Reset();
        }
    }
}
