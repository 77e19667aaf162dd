namespace Weltezo.General.Utilities.DebugTrace {
    /// <summary>
    /// Format code location to easily identify the trace source.
    /// </summary>
    internal static class DebugHelpers {

        public static string FormatCallerData(string file, string member, int line) {
            // The leading newline puts the location on a line of its own, e.g.
            // "\n(C:\src\A.cs:Run():42)".
            return string.Format("\n({0}:{1}():{2})", file, member, line);
        }
    }
}
