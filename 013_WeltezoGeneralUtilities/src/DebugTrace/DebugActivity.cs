namespace Weltezo.General.Utilities.DebugTrace {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Provide helper methods for managing the current (thread local) activity id.
    /// </summary>
    public static class DebugActivity {

        /// <summary>
        /// Each thread keeps its own stack of saved (activity id, name) pairs, so Start and Stop
        /// must be paired on the same thread.
        /// </summary>
        [ThreadStatic]
        private static Stack<(Guid, string)> activityStack;

        /// <summary>
        /// Created lazily because a ThreadStatic initializer would run only on the first thread.
        /// </summary>
        private static Stack<(Guid, string)> ActivityStack {
            get {
                if (activityStack == null) {
                    activityStack = new Stack<(Guid, string)>();
                }
                return activityStack;
            }
        }

        /// <summary>
        /// Start a new activity and transfer to it.
        /// </summary>
        /// <param name="activityName">Name of the new activity.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUGTRACE")]
        public static void Start(string activityName, [CallerMemberName] string callerMember = "", [CallerFilePath] string callerFile = "", [CallerLineNumber] int callerLine = 0) {
            // NoInlining keeps the calling assembly as the direct caller, so the trace goes to the
            // caller's own source.
            var trace = DebugTraceSource.Get(Assembly.GetCallingAssembly());
            var newActivityId = Guid.NewGuid();

            // The transfer is traced before the id changes, so it is logged under the outgoing
            // activity and links it to the new one.
            trace.TraceTransfer(0, "Transfer to activity '" + activityName + "'" + DebugHelpers.FormatCallerData(callerFile, callerMember, callerLine), newActivityId);
            // The stack keeps the outgoing id paired with the new activity's name; Stop restores
            // that id and reports that name.
            ActivityStack.Push((Trace.CorrelationManager.ActivityId, activityName));
            Trace.CorrelationManager.ActivityId = newActivityId;
            trace.TraceEvent(TraceEventType.Start, 0, activityName);
        }

        /// <summary>
        /// Stop the current activity and transfer back to the last activity.
        /// If there is no matching 'Start' call, this method does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUGTRACE")]
        public static void Stop([CallerMemberName] string callerMember = "", [CallerFilePath] string callerFile = "", [CallerLineNumber] int callerLine = 0) {
            var trace = DebugTraceSource.Get(Assembly.GetCallingAssembly());
            // An unmatched Stop still writes a Stop event named "(unknown)" but leaves the current
            // activity id unchanged.
            var hasPrevious = ActivityStack.Count > 0;
            var prevActivityId = Guid.Empty;
            var prevActivityName = "(unknown)";

            if (hasPrevious) {
                (prevActivityId, prevActivityName) = ActivityStack.Pop();
                trace.TraceTransfer(0, "Activity end: '" + prevActivityName + "'" + DebugHelpers.FormatCallerData(callerFile, callerMember, callerLine), prevActivityId);
            }

            // The Stop event is written before the restore, so it stays under the activity being
            // ended.
            trace.TraceEvent(TraceEventType.Stop, 0, prevActivityName);

            if (hasPrevious) {
                Trace.CorrelationManager.ActivityId = prevActivityId;
            }
        }
    }
}
