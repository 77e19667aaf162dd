namespace Weltezo.Shell
{
    /// <summary>
    /// The network icon of the console status: the console's part in a network session.
    /// </summary>
    public enum NetworkIcons
    {
        /// <summary>
        /// No session role to show.
        /// </summary>
        None,
        NoIpAddress,
        /// <summary>
        /// A backup of the show to the other consoles is in progress.
        /// </summary>
        Updating,
        /// <summary>
        /// Following the session of another console.
        /// </summary>
        Slave,
        /// <summary>
        /// Hosting a session that has clients.
        /// </summary>
        Master,
    }
}
