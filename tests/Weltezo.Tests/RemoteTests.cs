/*
 * Checks the session the remote creates for an emulator connection. It loads the internal
 * TitanEmulatorSession type by reflection, shows that calling FullConnect twice raises Connected
 * only once, and reads the emulator's fixtures and live playbacks through the clients that
 * GetClient returns.
 */
using System;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Remote;
using Weltezo.Titan.Controllers.Session;
using Xunit;

namespace Weltezo.Tests
{
    public class RemoteTests
    {
        [Fact]
        public void EmulatorSessionConnectsAndHandsOutTheEmulatorsServices()
        {
            // RemotePanelManager makes this session for "ConnectToEmulator"; it is internal to the remote
            var type = typeof(RemotePanelManager).Assembly.GetType("Weltezo.Remote.TitanEmulatorSession");
            // Passing true to CreateInstance lets it use a non-public parameterless constructor,
            // which the internal type needs.
            var session = (ISessionConnection)Activator.CreateInstance(type, true);
            int connected = 0;
            session.Connected += (s, e) => connected++;
            session.FullConnect();
            session.FullConnect();
            Assert.Equal(1, connected);

            var fixtures = session.GetClient<IFixtures>().Client;
            Assert.Equal(new[] { 1001, 1002, 1003 }, fixtures.Fixtures.Select(f => f.Id).OrderBy(id => id));
            var live = session.GetClient<ILivePlayback>().Client;
            // Playing 2001 on the Live stream makes it the only entry in LivePlaybacks.
            live.Play(2001, -1f, AcwOutputStream.Live, new AcwClientId("remote"));
            Assert.Equal(new[] { 2001 }, live.LivePlaybacks);
        }
    }
}
