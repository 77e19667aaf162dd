/*
 * One connection contract that joins the Titan session, its session info, hub notify events and
 * disposal, and adds calls to connect, disconnect and test the connection.
 */
using System;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;

namespace Weltezo.Titan.Controllers.Session
{
    public interface ISessionConnection : ITitanSession, ISessionInfo, IDisposable, ITitanHubClientNotifyEvents
    {
        bool TestConnection();
        void Disconnect();
        void FullConnect();
    }

}
