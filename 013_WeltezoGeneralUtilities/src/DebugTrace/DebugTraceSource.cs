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
        /// Cached per name so each assembly shares one TraceSource; the dictionary is not locked,
        /// so concurrent first calls can race.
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
            if (sources.TryGetValue(name, out var existing)) {
                return existing;
            }
            var newSource = new TraceSource(name);
            // Add throws if another thread inserted the same name after the lookup.
            sources.Add(name, newSource);
            return newSource;
        }
    }
}
