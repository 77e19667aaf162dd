/*
 * Writes caller-tagged information messages to the calling assembly's trace source; calls compile
 * away unless DEBUGTRACE is defined.
 */
namespace Weltezo.General.Utilities.DebugTrace {
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Certain methods that you can use to write to the TraceSource.
    /// </summary>
    public static class DebugTrace {

        /// <summary>
        /// Prevents inlining so GetCallingAssembly reports the assembly that called Info, not one
        /// further up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUGTRACE")]
        public static void Info(string text, [CallerMemberName] string callerMember = "", [CallerFilePath] string callerFile = "", [CallerLineNumber] int callerLine = 0) {
            DebugTraceSource.Get(Assembly.GetCallingAssembly()).TraceInformation(text + DebugHelpers.FormatCallerData(callerFile, callerMember, callerLine));
        }
    }
}
