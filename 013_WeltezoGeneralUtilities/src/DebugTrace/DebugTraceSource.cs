namespace Weltezo.General.Utilities.DebugTrace {
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Create a trace source from the source switch specified in the app/web.config DLL line.
    /// </summary>
    public static class DebugTraceSource {

        /// <summary>
        /// Cached per name so each assembly shares one TraceSource; guarded by locking itself.
        /// </summary>
        private static Dictionary<string, TraceSource> sources = new Dictionary<string, TraceSource>();

        /// <summary>
        /// NoInlining keeps GetCallingAssembly from resolving to this library when the call is
        /// inlined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TraceSource Get() {
            return Get(Assembly.GetCallingAssembly());
        }

        public static TraceSource Get(Assembly caller) {
            return Get(caller.GetName().Name);
        }

        public static TraceSource Get(string name) {
            lock (sources) {
                if (sources.TryGetValue(name, out var existing)) {
                    return existing;
                }
                var newSource = new TraceSource(name);
                sources.Add(name, newSource);
                return newSource;
            }
        }
    }
}
