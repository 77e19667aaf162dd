using System;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Which software versions of a server and a client work together.
    /// </summary>
    public static class AcwVersionPolicy
    {
        /// <summary>
        /// True when the server's version has the client's major and minor numbers; a server
        /// version that is not a version number is never compatible.
        /// </summary>
        public static bool IsCompatibleVersion(string serverVersion, Version clientVersion)
        {
            Version server;
            return Version.TryParse(serverVersion, out server) && clientVersion != null
                && server.Major == clientVersion.Major && server.Minor == clientVersion.Minor;
        }
    }
}
