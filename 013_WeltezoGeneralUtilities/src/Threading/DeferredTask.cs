/*
 * Runs a piece of work once after a delay, and each new request pushes the delay back. ResetTimer
 * marks the work as pending and re-arms a one-shot timer. When the timer fires, TimerTick claims
 * the pending flag and runs DoWork, either on the timer's thread or through the InvokeQueue.
 * CompleteDefered runs pending work at once on the caller's thread, and AbandonDefered drops it.
 * Every path takes workLock before critical, so runs of the work never overlap and the pending
 * flag and timer change together.
 */
using System;
using System.Threading;
namespace Weltezo.General.Utilities.Threading {
    public abstract class DeferredTaskTemplate : IDisposable {
        protected Timer timer;
        protected readonly InvokeQueue workQueue;
        /// <summary>
        /// Guards pending and the timer; it is held only briefly and never while the work runs.
        /// </summary>
        protected object critical = new object();
        /// <summary>
        /// Held for the whole claim-and-run sequence, so a run in progress blocks CompleteDefered,
        /// AbandonDefered and the next tick.
        /// </summary>
        protected object workLock = new object();
        protected Action<Exception> handleExceptionAction;
        /// <summary>
        /// Acts as the single claim token: whichever of TimerTick or CompleteDefered clears it
        /// first runs the work, so each scheduling yields at most one run.
        /// </summary>
        protected bool pending;

        [Obsolete]
        public DeferredTaskTemplate() {
            // The timer is created unarmed and fires only after ResetTimer calls Change.
            this.timer = new Timer(this.TimerTick);
        }

        [Obsolete]
        public DeferredTaskTemplate(InvokeQueue workQueue) : this() {
            this.workQueue = workQueue;
        }

        [Obsolete]
        public event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

        [Obsolete]
        protected void RaiseUnhandledException(Exception ex) {
            if(this.UnhandledException != null) {
                this.UnhandledException(this, new UnhandledExceptionEventArgs(ex, false));
            }
        }

        public DeferredTaskTemplate(Action<Exception> handleExceptionAction) {
            if(handleExceptionAction == null) {
                throw new ArgumentNullException("You cannot create a DeferredTask instance without a method of handling exceptions.");
            }
            this.timer = new Timer(this.TimerTick);
            this.handleExceptionAction = handleExceptionAction;
        }

        public DeferredTaskTemplate(InvokeQueue workQueue, Action<Exception> handleExceptionAction) : this(handleExceptionAction) {
            this.workQueue = workQueue;
        }

        protected void ResetTimer(TimeSpan delayTime) {
            lock(this.critical) {
                this.pending = true;
                // The period is infinite, so the timer fires once. Calling this every 100 ms with
                // a 500 ms delay keeps moving the deadline until the calls stop.
                this.timer.Change(delayTime, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Returns false when nothing is pending. When the work is already running on the timer,
        /// this call waits on workLock and then finds pending cleared.
        /// </summary>
        public virtual bool CompleteDefered() {
            lock(this.workLock) {
                bool canDoWork = false;
                lock(this.critical) {
                    if(this.pending) {
                        this.pending = false;
                        // The timer is disarmed; even if a tick is already on its way, it will
                        // find pending false and do nothing.
                        this.timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                        canDoWork = true;
                    }
                }
                if(canDoWork) {
                    this.DoWork();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Waits for any run in progress to finish, then clears the flag. The timer stays armed,
        /// but its tick will find nothing to do.
        /// </summary>
        public void AbandonDefered() {
            lock(this.workLock) {
                lock(this.critical) {
                    this.pending = false;
                }
            }
        }

        public bool IsPending {
            get {
                lock(this.critical) {
                    return this.pending;
                }
            }
        }

        protected abstract void DoWork();

        /// <summary>
        /// Exceptions from the work, including any that surface through the queue's Invoke, reach
        /// the catch below. There they go to both the obsolete event and the handler action;
        /// objects built with an obsolete constructor have no handler, so only the event fires.
        /// </summary>
        protected virtual void TimerTick(object state) {
            try {
                lock(this.workLock) {
                    bool canDoWork = false;
                    lock(this.critical) {
                        if(this.pending) {
                            this.pending = false;
                            canDoWork = true;
                        }
                    }
                    if(canDoWork) {
                        if(this.workQueue != null) {
                            this.workQueue.Invoke(this.DoWork);
                        } else {
                            this.DoWork();
                        }
                    }
                }
            } catch(Exception ex) {
                this.RaiseUnhandledException(ex);
                if(this.handleExceptionAction != null) {
                    this.handleExceptionAction(ex);
                }
            }
        }

        /// <summary>
        /// The queue passed in is disposed along with the timer, so this task owns it.
        /// </summary>
        public virtual void Dispose() {
            this.timer.Dispose();
            if(this.workQueue != null) {
                this.workQueue.Dispose();
            }
        }
    }

    public class DeferredTask : DeferredTaskTemplate {
        private Action work;

        [Obsolete]
        public DeferredTask() : base() { }

        [Obsolete]
        public DeferredTask(InvokeQueue workQueue) : base(workQueue) { }

        [Obsolete]
        public Action Work {
            get {
                return this.work;
            }
            set {
                this.work = value;
            }
        }

        public DeferredTask(Action work, Action<Exception> handleExceptionAction) : base(handleExceptionAction) {
            this.work = work;
        }

        public DeferredTask(Action work, InvokeQueue workQueue, Action<Exception> handleExceptionAction) : base(workQueue, handleExceptionAction) {
            this.work = work;
        }

        /// <summary>
        /// Throws if no work was given; otherwise each call restarts the full delay.
        /// </summary>
        public void RunDefered(TimeSpan delayTime) {
            if(this.work == null) {
                throw new InvalidOperationException("Cannot run a deferred task when no work has been defined.");
            }
            this.ResetTimer(delayTime);
        }

        /// <summary>
        /// The null check covers work cleared by Dispose or the Work setter after scheduling.
        /// </summary>
        protected override void DoWork() {
            if(this.work != null) {
                this.work();
            }
        }

        public override void Dispose() {
            // Clearing the work before disposing the timer means a tick already in flight finds
            // nothing to run.
            this.work = null;
            base.Dispose();
        }
    }
}
