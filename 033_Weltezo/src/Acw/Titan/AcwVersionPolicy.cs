using System;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Decides whether a client may work with a server of a given software version.
    /// </summary>
    public static class AcwVersionPolicy
    {
        /// <summary>
        /// True when the server's version text names the same version as the client's. An
        /// unreadable or missing version is never compatible.
        /// </summary>
        public static bool IsCompatibleVersion(string serverVersion, Version clientVersion)
        {
            Version server;
            return clientVersion != null && Version.TryParse(serverVersion, out server) && server == clientVersion;
        }
    }
}
