// Replacement for ParallelExtensionsExtras' QueuedTaskScheduler (not served here): a task scheduler with its own
// threads, as 023's MediaEngine constructs it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System.Threading.Tasks.Schedulers
{
    /// <summary>
    /// Runs the tasks queued to it, in order, on a fixed set of dedicated threads.
    /// </summary>
    public sealed class QueuedTaskScheduler : TaskScheduler, IDisposable
    {
        readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();
        readonly Thread[] threads;

        public QueuedTaskScheduler(int threadCount, string threadName = "", bool useForegroundThreads = false)
        {
            if (threadCount < 1)
                throw new ArgumentOutOfRangeException(nameof(threadCount));
            threads = Enumerable.Range(0, threadCount).Select(i => new Thread(Run)
            {
                Name = string.Format("{0} ({1})", threadName, i),
                IsBackground = !useForegroundThreads
            }).ToArray();
            foreach (var thread in threads)
                thread.Start();
        }

        public override int MaximumConcurrencyLevel => threads.Length;

        void Run()
        {
            foreach (var task in tasks.GetConsumingEnumerable())
                TryExecuteTask(task);
        }

        protected override void QueueTask(Task task)
        {
            tasks.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return threads.Contains(Thread.CurrentThread) && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return tasks.ToArray();
        }

        /// <summary>
        /// Lets the threads finish the tasks already queued, then end.
        /// </summary>
        public void Dispose()
        {
            tasks.CompleteAdding();
        }
    }
}
