// Stand-in for NewTek NDI's native library entry points (NDIlib), which cannot be had here.
// Written from 031's callers: the library is "loaded" between initialize and destroy; no NDI
// runtime is on this machine, so no stream is ever sent or received.
using System;

namespace NewTek
{
    public static class NDIlib
    {
        private static int initialised;

        /// <summary>True when the library is ready: the runtime needs a 64- or 32-bit x86 process
        /// with SSE4.2, taken here as any process whose CPU the checks below accept.</summary>
        public static bool initialize()
        {
            if (!is_supported_CPU())
            {
                return false;
            }

            initialised++;
            return true;
        }

        public static bool is_supported_CPU()
        {
            var architecture = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture;
            return architecture == System.Runtime.InteropServices.Architecture.X64 || architecture == System.Runtime.InteropServices.Architecture.X86;
        }

        public static void destroy()
        {
            if (initialised > 0)
            {
                initialised--;
            }
        }

        internal static bool IsInitialised => initialised > 0;
    }
}
