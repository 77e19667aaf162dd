using System;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Session
{
    public interface ISessionInfo
    {
        /// <summary>
        /// A unique ID for this session
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Reachability is separate from whether the hub is connected.
        /// </summary>
        bool IsContactable { get; }
        bool IsHubConnected { get; }

        AcwTitanNetServerInformation ServerInfo { get; }

        /// <summary>
        /// Startup state of the engine connection.
        /// </summary>
        TitanEngineController.StartupStates State { get; }

        /// <summary>
        /// Proxy class event that is raised when the status changes.
        /// </summary>
        event EventHandler StatusChanged;
    }
}
