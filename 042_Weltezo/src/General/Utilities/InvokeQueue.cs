/*
 * Queues delegates on a WorkQueue as items that carry a delegate, its arguments, an optional
 * millisecond timeout and a ManualResetEvent set once the item has been handled. UniqueInvoke
 * coalesces calls by key: while an item for a key is still waiting, later calls rewrite that same
 * item instead of queuing another. OnItemOut drops the key from the pending map just before the
 * delegate runs. The int-keyed InvokeQueue adds plain Invoke calls and FlushCurrent, which waits
 * for a marker item queued behind everything already pending.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Weltezo.General.Utilities
{
    public class InvokeQueue : InvokeQueue<int>
    {
        public InvokeQueue() : base() { }
        public InvokeQueue(bool useThreadPool) : base(useThreadPool) { }
        public InvokeQueue(bool useThreadPool = true, bool processOnlyLastSentAction = false) : base(useThreadPool, processOnlyLastSentAction) { }

        /// <summary>
        /// Items queued here get key 0 and timeout 0, so OnItemOut calls the delegate directly
        /// rather than through the timed path.
        /// </summary>
        public InvokeQueueItem<int> Invoke(Delegate method, params object[] parameters)
        {
            var item = new InvokeQueueItem<int>(0, method, parameters);
            this.Enqueue(item);
            return item;
        }

        public InvokeQueueItem<int> Invoke(Action method)
        {
            var item = new InvokeQueueItem<int>(0, method);
            this.Enqueue(item);
            return item;
        }

        /// <summary>
        /// Runs with no timeout, so the coalesced item is invoked directly rather than through the
        /// timed path.
        /// </summary>
        public override InvokeQueueItem<int> UniqueInvoke(int id, Delegate method, params object[] parameters)
        {
            return UniqueInvoke(id, TimeSpan.Zero, method, parameters);
        }

        public bool FlushCurrent(int timeout = -1)
        {
            // WaitOne(0) only tests the flushed event without blocking; if the queue is empty and
            // that event is already set, there is nothing to wait for.
            if (IsEmpty && flushed.WaitOne(0))
            {
                return true;
            }
            // The marker action is queued behind whatever is pending. Waiting on its event returns
            // true once the marker has run, or false when timeout milliseconds pass first; -1
            // waits without limit.
            var queuePointReached = new ManualResetEvent(false);
            Invoke(() => queuePointReached.Set());
            return queuePointReached.WaitOne(timeout);
        }
    }

    public class InvokeQueue<T> : WorkQueue<InvokeQueueItem<T>>
    {
        /// <summary>
        /// Items still waiting to run, by key. It is guarded by locking the dictionary itself,
        /// which Clear, UniqueInvoke and OnItemOut all do.
        /// </summary>
        private Dictionary<T, InvokeQueueItem<T>> uniqueInvokeItems = new Dictionary<T, InvokeQueueItem<T>>();
        /// <summary>
        /// Default merge for coalesced calls: the newer argument array replaces the older one.
        /// </summary>
        private readonly Func<object[], object[], object[]> aggregateParametersDefault = (a, b) => b;
        private readonly bool processOnlyLastSentAction;

        public InvokeQueue(bool useThreadPool) : base(useThreadPool) { }
        public InvokeQueue() : base() { }

        /// <summary>
        /// With processOnlyLastSentAction, an item that has newer items queued behind it is
        /// skipped (its CompleteSignal is still set), so only the last one sent runs.
        /// </summary>
        public InvokeQueue(bool useThreadPool, bool processOnlyLastSentAction) : base(useThreadPool)
        {
            this.processOnlyLastSentAction = processOnlyLastSentAction;
        }

        public override void Clear()
        {
            // Holding the same lock as UniqueInvoke empties the pending map and the queue
            // together, so no key is left pointing at a discarded item.
            lock (uniqueInvokeItems)
            {
                uniqueInvokeItems.Clear();
                base.Clear();
            }
        }

        public InvokeQueueItem<T> Invoke(Delegate method, int timeout, params object[] parameters)
        {
            var item = new InvokeQueueItem<T>(method, timeout, parameters);
            this.Enqueue(item);
            return item;
        }

        public virtual InvokeQueueItem<T> UniqueInvoke(T key, Delegate method, params object[] parameters)
        {
            return UniqueInvoke(key, TimeSpan.Zero, method, parameters);
        }

        public InvokeQueueItem<T> UniqueInvoke(T key, TimeSpan timeOut, Delegate method, params object[] parameters)
        {
            return UniqueInvoke(key, timeOut, method, aggregateParametersDefault, parameters);
        }

        public InvokeQueueItem<T> UniqueInvoke(T key, TimeSpan timeOut, Delegate method, Func<object[], object[], object[]> aggregateParameters, params object[] parameters)
        {
            InvokeQueueItem<T> workItem;
            lock (uniqueInvokeItems)
            {
                // A waiting item for this key is updated in place and returned, so both callers
                // share its CompleteSignal. Example: UniqueInvoke(5, m, "a") followed by
                // UniqueInvoke(5, m, "b") before the item runs gives one call, m("b").
                if (uniqueInvokeItems.TryGetValue(key, out workItem))
                {
                    // The timeout is stored in whole milliseconds; TimeSpan.Zero gives 0, which
                    // selects the direct call in OnItemOut.
                    workItem.Timeout = (int)timeOut.TotalMilliseconds;
                    workItem.Method = method;
                    workItem.Parameters = aggregateParameters(workItem.Parameters, parameters);
                    return workItem;
                }

                workItem = new InvokeQueueItem<T>(key, method, parameters);
                workItem.Timeout = (int)timeOut.TotalMilliseconds;
                // Registering and enqueuing inside the lock means a second caller with the same
                // key always finds this item.
                uniqueInvokeItems.Add(key, workItem);
                Enqueue(workItem);
            }
            return workItem;
        }

        private delegate void AsyncInvokeHandler(InvokeQueueItem<T> item);

        protected override void OnItemOut(InvokeQueueItem<T> item)
        {
            try
            {
                // The key is released before the delegate runs, so a UniqueInvoke arriving during
                // execution queues a fresh item instead of changing the one already under way.
                lock (uniqueInvokeItems)
                {
                    if (item.Key != null)
                    {
                        uniqueInvokeItems.Remove(item.Key);
                    }
                }

                // On this early return the finally block still runs, but base.OnItemOut is not
                // reached.
                if (processOnlyLastSentAction && !IsEmpty)
                {
                    return;
                }

                if (item.Timeout > 0)
                {
                    var asyncInvoke = new AsyncInvokeHandler(AsyncInvoke);
                    // Runs the delegate on another thread through BeginInvoke and waits up to
                    // Timeout milliseconds. On expiry the TimeoutException is thrown while that
                    // call keeps running.
                    if (!asyncInvoke.BeginInvoke(item, null, null).AsyncWaitHandle.WaitOne(item.Timeout, false))
                    {
                        throw new TimeoutException(string.Format("A timeout occurred while waiting for a function to complete. The id of the work item was '{0}' and the method was called '{1}'.", item.Key, item.Method.ToString()));
                    }
                }
                else
                {
                    // With no timeout, an exception from the delegate comes out of DynamicInvoke
                    // wrapped in TargetInvocationException and propagates after the signal is set.
                    item.Method.DynamicInvoke(item.Parameters);
                }
            }
            finally
            {
                // Set whether the delegate finished, threw, timed out or was skipped, so waiters
                // on CompleteSignal are always released.
                item.CompleteSignal.Set();
            }

            base.OnItemOut(item);
        }

        protected void AsyncInvoke(InvokeQueueItem<T> item)
        {
            try
            {
                item.Method.DynamicInvoke(item.Parameters);
            }
            catch (Exception ex)
            {
                // On the timed path the caller only waits on the handle, so exceptions are
                // reported through OnUnhandledException instead of being rethrown.
                OnUnhandledException(new UnhandledExceptionEventArgs(ex, false));
            }
        }
    }

    public class InvokeQueueItem : InvokeQueueItem<int>
    {
        public InvokeQueueItem(int key, Delegate method, params object[] parameters) : base(key, method, parameters) { }
        public InvokeQueueItem(Delegate method, int timeout, params object[] parameters) : base(method, timeout, parameters) { }
    }

    public class InvokeQueueItem<T>
    {
        private T key;
        private Delegate method;
        private object[] parameters;
        /// <summary>
        /// Created unsignaled; OnItemOut sets it once the item has been handled.
        /// </summary>
        private ManualResetEvent workCompletedSignal = new ManualResetEvent(false);
        private int timeout;

        public InvokeQueueItem(T key, Delegate method, params object[] parameters)
        {
            this.Key = key;
            this.Method = method;
            this.Parameters = parameters;
        }

        /// <summary>
        /// Leaves Key at its default value; a positive timeout sends the call through the timed
        /// path in OnItemOut.
        /// </summary>
        public InvokeQueueItem(Delegate method, int timeout, params object[] parameters)
        {
            this.Method = method;
            this.Parameters = parameters;
            this.Timeout = timeout;
        }

        public T Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        public Delegate Method
        {
            get
            {
                return method;
            }
            set
            {
                method = value;
            }
        }

        public object[] Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                parameters = value;
            }
        }

        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        public ManualResetEvent CompleteSignal
        {
            get
            {
                return workCompletedSignal;
            }
            set
            {
                workCompletedSignal = value;
            }
        }
    }
}
