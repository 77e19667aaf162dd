using System;
using System.Collections.Generic;
using System.Threading;

namespace Weltezo.General.Utilities
{
    /// <summary>Queuing that will work off requests. </summary>
    public class WorkQueue<ItemType> : Queue<ItemType>, IDisposable
    {
        private readonly object _queLock = new object();
        private readonly AutoResetEvent _signalNewItem = new AutoResetEvent(false);
        private readonly AutoResetEvent _signalTerminateThread = new AutoResetEvent(false);
        private Thread _workerThread;
        private bool useThreadPool = true;
        private readonly object workThreadLock = new object();
        private int _workersRunning;
        private int maxWorkThreads = 1; // Default to 1.
        protected ManualResetEvent flushed = new ManualResetEvent(true);
        protected Action<Exception> handleExceptionAction;

        /// <summary>Constructor that allows the setting of the thread pool option.</summary>
        /// <remarks>Make this obsolete because we should always be required to use
        /// an exception type.
        /// </remarks>
        [Obsolete]
        public WorkQueue(bool useThreadPool)
        {
            this.useThreadPool = useThreadPool;
        }

        /// <summary>
        /// Constructs an instance using the original thread pooling method.
        /// </summary>
        /// <remarks>This ctor is now obsolete.  We should never be creating instances
        /// of this without the ability to process unhandled exceptions.
        /// </remarks>
        [Obsolete]
        public WorkQueue()
            : this(true)
        {
        }

        /// <summary>This event is raised when processing an item throws an exception.</summary>
        [Obsolete]
        public event UnhandledExceptionEventHandler UnhandledException;

        /// <summary>Raise the UnhandledException event.</summary>
        /// <param name="eventArgs">  The arguments for the event. </param>
        [Obsolete]
        protected void OnUnhandledException(UnhandledExceptionEventArgs eventArgs)
        {
            if (UnhandledException != null)
            {
                UnhandledException(this, eventArgs);
            }
        }



        /// <summary>Constructor that allows the setting of the thread pool option.</summary>
        /// <param name="useThreadPool">  If true, it will use the thread pool. </param>
        /// <param name="handleExceptionAction">  The method that handles exceptions. </param>
        public WorkQueue(bool useThreadPool, Action<Exception> handleExceptionAction)
        {
            if (handleExceptionAction == null)
            {
                throw new ArgumentNullException("You cannot create a WorkQueue instance without a method of handling exceptions.");
            }
            this.useThreadPool = useThreadPool;
            this.handleExceptionAction = handleExceptionAction;
        }

        /// <summary>Constructor that uses the thread pool.</summary>
        public WorkQueue(Action<Exception> handleExceptionAction)
            : this(true, handleExceptionAction)
        {
        }

        /// <summary>This event is raised as items are dequeued,
        /// such that you can handle them type safely.</summary>
        public event EventHandler<AsyncQueueEventArgs<ItemType>> ItemOut;

        /// <summary> Start the queue working.</summary>
        public bool Start()
        {
            return this.Start(ThreadPriority.Normal);
        }

        /// <summary> Start the queue working.</summary>
        public bool Start(ThreadPriority priority)
        {
            // Both locks are taken so the alive check, the switch away from pooled threads and the
            // thread creation happen as one step; without them two callers could each see no live
            // thread and start two dedicated workers.
            lock (workThreadLock)
            {
                lock (_queLock)
                {
                    if (_workerThread == null || !_workerThread.IsAlive)
                    {
                        // From here on Enqueue no longer queues pool workers, so only the
                        // dedicated thread drains the queue, even if it later stops.
                        this.useThreadPool = false;

                        // Counted before the thread runs; the dedicated Worker decrements in its
                        // finally, so the count goes back to zero when it exits.
                        Interlocked.Increment(ref _workersRunning);
                        // Clears a stop request left over from an earlier Stop, otherwise the new
                        // thread would see it in WaitAny and exit at once.
                        _signalTerminateThread.Reset();
                        _workerThread = new Thread(new ThreadStart(Worker));
                        _workerThread.Priority = priority;
                        _workerThread.Name = "Asynchronous Queue Thread";
                        _workerThread.Start();
                    }
                }
            }

            return true;
        }

        /// <summary>Allows you to turn on and off the isBackground flag of the thread if and only
        /// if you are not using the thread pool.</summary>
        public bool BackgroundThread
        {
            get
            {
                if (_workerThread == null)
                {
                    return true;
                }
                else
                {
                    return _workerThread.IsBackground;
                }
            }
            set
            {
                if (_workerThread != null)
                {
                    _workerThread.IsBackground = value;
                }
            }
        }

        /// <summary>Stop the queue.</summary>
        public void Stop()
        {
            lock (workThreadLock)
            {
                // Set before the alive check, so a stop request is also pending for a
                // pooled-thread queue, where it has no effect.
                _signalTerminateThread.Set();
                if (_workerThread != null && _workerThread.IsAlive)
                {
                    // Waits up to 60000 ms, one minute, for the thread to finish its current pass
                    // through the queue.
                    bool stopped = _workerThread.Join(60000);
                    if (!stopped)
                    {
                        _workerThread.Abort();

                        // Ensure stop/abort decrements the work thread count.
                        Interlocked.Decrement(ref this._workersRunning);
                    }
                }
            }
        }

        /// <summary>This property will control the number of background worker threads.</summary>
        public int MaxWorkThreads
        {
            get
            {
                return this.maxWorkThreads;
            }
            set
            {
                this.maxWorkThreads = value;
            }
        }

        /// <summary>Internal method used to start a thread from the thread pool.</summary>
        private void StartWorker()
        {
            lock (_queLock)
            {
                // Pool workers are only counted here, so at most MaxWorkThreads of them drain the
                // queue at once; with a dedicated thread nothing is queued.
                if (useThreadPool && this._workersRunning < MaxWorkThreads)
                {
                    Interlocked.Increment(ref this._workersRunning);
                    ThreadPool.QueueUserWorkItem(Worker);
                }
            }
        }

        /// <summary>Clear the queue.</summary>
        public virtual new void Clear()
        {
            lock (_queLock)
            {
                base.Clear();
            }
        }

        /// <summary>
        /// Enqueues the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public new void Enqueue(ItemType item)
        {
            lock (_queLock)
            {
                base.Enqueue(item);
                // Reset under the same lock as the add, so a Flush that starts after Enqueue
                // returns waits for this item.
                this.flushed.Reset();
            }

            // The worker is started only after the lock is released, because StartWorker takes the
            // same lock.
            this.StartWorker();
            // AutoResetEvent keeps a single signal, so several Enqueue calls during one pass wake
            // the dedicated thread once; ProcessQueue then drains everything.
            _signalNewItem.Set();
        }


        /// <summary>Worker thread for a thread pool environment.</summary>
        /// <param name="state">  State. </param>
        private void Worker(object state)
        {
            bool threadClosedGracefully = false;

            try
            {
                bool shouldContinue = true;

                // After sending the item, check again to see if there's any new work to
                // be done, and then if there's no more work to be done, exit the thread.
                // This will help minimize spinning up threads.
                while (shouldContinue)
                {
                    this.ProcessQueue();

                    // The emptiness check and the decrement share one lock with StartWorker's
                    // check, so an item enqueued here either is seen now or starts a new worker.
                    lock (_queLock)
                    {
                        if (this.Count == 0)
                        {
                            Interlocked.Decrement(ref _workersRunning);
                            threadClosedGracefully = true;
                            shouldContinue = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
#pragma warning disable 0612
                this.OnUnhandledException(new UnhandledExceptionEventArgs(ex, false));
#pragma warning restore 0612
                if (this.handleExceptionAction != null)
                {
                    this.handleExceptionAction(ex);
                }
            }
            finally
            {
                // Exceptions from ProcessQueue or the handlers skip the graceful decrement; this
                // one keeps the count right so later items can still start a pool worker.
                if (!threadClosedGracefully)
                {
                    Interlocked.Decrement(ref _workersRunning);
                }

            }
        }

        /// <summary>Internal method used to process the requests in the queue, both
        /// when using the thread pool and when spinning off our own thread pool.</summary>
        private void ProcessQueue()
        {
            bool process = true;
            while (process)
            {
                bool itemDequeued;


                ItemType tItem;
                // Only the dequeue is locked; the item is handed to subscribers outside the lock
                // so a slow handler does not block Enqueue.
                lock (_queLock)
                {
                    if (Count > 0)
                    {
                        tItem = this.Dequeue();
                        itemDequeued = true;
                    }
                    else
                    {
                        itemDequeued = false;
                        tItem = default(ItemType);
                    }
                }

                if (itemDequeued)
                {
                    // An exception from one item is reported and the loop goes on, so a failing
                    // subscriber does not stop later items.
                    try
                    {
                        this.OnItemOut(tItem);
                    }
                    catch (Exception ex)
                    {
#pragma warning disable 0612
                        this.OnUnhandledException(new UnhandledExceptionEventArgs(ex, false));
#pragma warning restore 0612
                        if (this.handleExceptionAction != null)
                        {
                            this.handleExceptionAction(ex);
                        }

                        System.Console.WriteLine(ex.ToString() + "<StackTrace>" + ex.StackTrace + "</StackTrace>");
                    }
                }
                lock (_queLock)
                {
                    process = Count > 0;
                    // Set under the lock that saw the queue empty, so an Enqueue's Reset is never
                    // undone by a late Set while its item waits or runs.
                    if (!process)
                    {
                        this.flushed.Set();
                    }
                }
            }
        }

        /// <summary>Event firing method.</summary>
        /// <param name="item">    The item. </param>
        protected virtual void OnItemOut(ItemType item)
        {
            if (ItemOut != null)
            {
                ItemOut(this, new AsyncQueueEventArgs<ItemType>(item));
            }
        }

        /// <summary>Internal method used to process the requests in the queue.</summary>
        private void Worker()
        {
            try
            {
                // WaitAny returns the lowest signalled index, so a pending stop at index 0 wins
                // over a new item at index 1.
                WaitHandle[] handles = new WaitHandle[2] { _signalTerminateThread, _signalNewItem };

                bool stopRequested = false;
                while (!stopRequested)
                {
                    switch (WaitHandle.WaitAny(handles))
                    {
                        case 0:
                            // Stop request.
                            stopRequested = true;
                            break;
                        case 1:
                            // New item arrived. Process it.
                            this.ProcessQueue();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
#pragma warning disable 0612
                this.OnUnhandledException(new UnhandledExceptionEventArgs(ex, false));
#pragma warning restore 0612
                if (this.handleExceptionAction != null)
                {
                    this.handleExceptionAction(ex);
                }
            }
            finally
            {
                Interlocked.Decrement(ref _workersRunning);
            }

        }

        /// <summary>Provides a way for you to wait until the queue has completed
        /// all requests in the queue.</summary>
        /// <param name="timeout">  The timeout. </param>
        public bool Flush(int timeout)
        {
            // Returns false if the queue is not drained within timeout milliseconds; returns true
            // straight away if nothing was ever enqueued.
            return this.flushed.WaitOne(timeout, false);
        }

        /// <summary>Test to see if the queue is empty.</summary>
        public bool IsEmpty
        {
            get
            {
                lock (_queLock)
                {
                    return Count == 0;
                }
            }
        }

        /// <summary>This property will test to see if the current thread is the queue thread. This
        /// is useful for debugging.  Would expect this to return false when using the thread pool
        /// because it should use a thread within the thread pool, not the queue thread.</summary>
        /// <remarks>A non-existent thread reference throws InvalidOperationException. </remarks>
        public bool IsQueueThread()
        {
            if (_workerThread == null)
            {
                throw new InvalidOperationException("IsWorkThread may only be called while the worker is running and you are not using the thread pool.");
            }
            // Compares managed thread ids; true only on the dedicated thread that Start created.
            return Thread.CurrentThread.ManagedThreadId == this._workerThread.ManagedThreadId;
        }


        /// <summary>Stops the queue.</summary>
        public void Dispose()
        {
            this.Stop();
        }
    }



    /// <summary> Define the class which will be passed around as an
    /// event argument, with the queue item. </summary>
    public class AsyncQueueEventArgs<ItemType> : EventArgs
    {
        private ItemType _item;
        public AsyncQueueEventArgs(ItemType item)
        {
            _item = item;
        }
        public ItemType Item { get { return _item; } set { _item = value; } }
    }


}
