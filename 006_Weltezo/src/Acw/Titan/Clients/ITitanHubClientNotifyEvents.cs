/*
 * Hub client notifications: a data-less Ping, connection termination, and a new master.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface ITitanHubClientNotifyEvents {
        event EventHandler Ping;
        event EventHandler<TerminateConnectionEventArgs> TerminateConnection;
        event EventHandler<NewMasterEventArgs> NewMaster;
    }
}
