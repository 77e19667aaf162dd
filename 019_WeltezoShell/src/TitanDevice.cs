using System;

namespace Weltezo.Shell
{
    /// <summary>
    /// This console as other devices on the network see it.
    /// </summary>
    public static class TitanDevice
    {
        /// <summary>
        /// The name the console goes by on the network: the machine name.
        /// </summary>
        public static string Label
        {
            get { return Environment.MachineName; }
        }
    }
}
