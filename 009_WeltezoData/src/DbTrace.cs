/*
 * Sends formatted debug trace events to the "Weltezo.Data" trace source; because of
 * Conditional("DEBUG"), calls to WriteLine are dropped, arguments included, unless DEBUG is
 * defined.
 */
using System.Diagnostics;

namespace Weltezo.Data
{
    static class DbTrace
    {
        private static TraceSource trace = new TraceSource("Weltezo.Data");

        [Conditional("DEBUG")]
        public static void WriteLine(TraceEventType level, DbTraceCodes code, string message, params object[] args)
        {
            trace.TraceEvent(level, (int)code, string.Format(message, args));
        }
    }
}
