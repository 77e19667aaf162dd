/*
 * Runs the ACN gateway once for the whole class against a virtual DMX panel and checks which sACN
 * packets, sent over loopback multicast, come out of its ports. The shared Running fixture
 * connects a hub client that adds the panel, a Dmx client whose NewDmxOutput frames fill a
 * blocking queue, and the gateway's service client, and it keeps a UDP sender and a sequence
 * counter. Each test bridges a universe to a port, sends packets with Send and reads that port's
 * slot-1 levels with LevelsUntil. Every test that reads frames uses its own port, so frames still
 * queued for another port by an earlier test are skipped, not read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Acn.Packets.sAcn;
using Acn.Rdm;
using Acn.RdmNet.Sockets;
using Acn.Sockets;
using Weltezo.Acn.Gateway;
using Weltezo.Acw.AcnGateway;
using Weltezo.Acw.UsbExpert;
using Weltezo.Acw.UsbExpert.Dmx;
using Xunit;
using EndpointToUniverse = global::Acn.Rdm.Packets.Net.EndpointToUniverse;

namespace Weltezo.Tests
{
    /// <summary>
    /// The ACN gateway (050) as 025's service runs it, against the panel-service stand-in on loopback: sACN sent to a
    /// universe's multicast group on the loopback interface (App.config: AcnInterface) comes out of the bridged port.
    /// </summary>
    public class AcnGatewayTests : IClassFixture<AcnGatewayTests.Running>
    {
        /// <summary>
        /// The panel id of the virtual panel and of each of its port entries; LevelsUntil drops
        /// frames of any other panel.
        /// </summary>
        const int PanelId = 50;

        /// <summary>
        /// Class fixture: xUnit builds one before the first test of the class, passes it to each
        /// test's constructor and disposes it after the last, so the gateway, its bridges and the
        /// frame queue carry over between tests.
        /// </summary>
        public class Running : IDisposable
        {
            public readonly GatewayController Gateway = new GatewayController();
            public readonly AcnGateway Client = new AcnGateway(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://localhost:18780/Acn/Gateway"));
            public readonly BlockingCollection<DmxData> Frames = new BlockingCollection<DmxData>();
            public readonly Guid Source = Guid.NewGuid();
            readonly Dmx output = new Dmx();
            readonly UdpClient sender = new UdpClient();
            /// <summary>
            /// The last sequence number sent; Send advances it before use, so the first packet
            /// carries 1, and after 255 the byte wraps to 0.
            /// </summary>
            byte sequence;

            public Running()
            {
                // the panel-service stand-in that the USB panel tests start on loopback
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(UsbExpertTests).TypeHandle);
                // Ports 1 to 4 take an ItemId equal to their number; the RDM test expects the
                // gateway's endpoint list to be exactly these four.
                Connected(new Hub()).AddVirtualPanel(new PanelInformation
                {
                    PanelId = PanelId, DeviceId = PanelId, Index = 1, Roles = PanelRoles.Dmx, DmxPortCount = 4,
                    DmxPorts = Enumerable.Range(1, 4).Select(port => new DmxPortInformation { PanelId = PanelId, ItemId = port }).ToList(),
                });
                // The handler is attached before the client connects, so frames relayed once the
                // connection is up reach the queue.
                output.NewDmxOutput += Frames.Add;
                Connected(output);
                Gateway.Start();
                // Tests begin with no bridges, and each test creates the ones it needs.
                Client.ClearAllDmxBridges();
                // Polls up to 100 times at 50 ms, 5 s in all, until the service client reports
                // ports; on timeout the loop just ends and later calls fail.
                for (int i = 0; i < 100 && Client.DmxPorts == null; i++) Thread.Sleep(50);
                // Multicast from this socket goes out through the loopback interface, the one the
                // gateway listens on, not through the default route's interface.
                sender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            }

            /// <summary>
            /// Connects, then polls IsAlive for up to 5 s; the client is returned even if it never
            /// comes alive.
            /// </summary>
            static T Connected<T>(T client) where T : IAcwControl
            {
                client.Connect();
                for (int i = 0; i < 100 && !client.IsAlive(); i++) Thread.Sleep(50);
                return client;
            }

            public byte Sequence => sequence;

            /// <summary>Sends slot 1 at the level to the universe's multicast group, as E1.31 lays it out.</summary>
            public void Send(int universe, byte level, byte priority = 100, Guid? source = null, byte? sequenceNumber = null, byte startCode = 0, short sync = 0)
            {
                var packet = new StreamingAcnDmxPacket();
                packet.Root.SenderId = source ?? Source;
                packet.Framing.Universe = (short)universe;
                packet.Framing.Priority = priority;
                // An explicit sequence number is sent as given and does not advance the counter.
                packet.Framing.SequenceNumber = sequenceNumber ?? ++sequence;
                packet.Framing.SyncPacketAddress = sync;
                // Index 0 holds the start code and index 1 the level of slot 1; no further slots
                // are sent.
                packet.Dmx.Data = new byte[] { startCode, level };
                var data = packet.ToArray();
                sender.Send(data, data.Length, new IPEndPoint(StreamingAcnSocket.GetUniverseAddress(universe), StreamingAcnSocket.DefaultPort));
            }

            /// <summary>The levels of slot 1 that come out of the port, up to the given one.</summary>
            public List<byte> LevelsUntil(int port, byte level)
            {
                var levels = new List<byte>();
                // Each wait lasts up to 10 s per frame, so the call times out only after 10 s pass
                // with no frame from any port.
                while (Frames.TryTake(out var frame, 10000))
                {
                    if (frame.PanelId != PanelId || frame.ItemId != port)
                        continue;
                    // Data[0] is slot 1; the returned list ends with the awaited level.
                    levels.Add(frame.Data[0]);
                    if (frame.Data[0] == level)
                        return levels;
                }
                throw new TimeoutException(string.Format("Level {0} did not come out of port {1}; seen: {2}", level, port, string.Join(" ", levels)));
            }

            /// <summary>
            /// Only the sender socket and the service client are closed; the gateway is not
            /// stopped.
            /// </summary>
            public void Dispose()
            {
                sender.Close();
                Client.Dispose();
            }
        }

        readonly Running gateway;

        public AcnGatewayTests(Running gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void UniverseSentOnLoopbackComesOutOfTheBridgedPortAndTheServiceReportsIt()
        {
            gateway.Client.CreateDmxBridge(7, 1);
            gateway.Send(7, 99);
            Assert.Equal(99, gateway.LevelsUntil(1, 99).Last());

            var stream = gateway.Client.DmxStreams;
            // The gateway reports one stream: universe 7, from the fixture's source, at Send's
            // default priority of 100, with no data loss.
            Assert.Equal(new object[] { 7, gateway.Source, 100, false }, new object[] { stream.Universe, stream.Id, stream.Priority, stream.DataLoss });
            Assert.Equal(7, gateway.Client.DmxPorts.BridgeUniverse);
        }

        [Fact]
        public void OtherUniversesStalePacketsOtherStartCodesAndDataAwaitingSyncDoNotComeOut()
        {
            // Level 10 sets up the bridge and the stream's last sequence number before the packets
            // that must be dropped.
            gateway.Client.CreateDmxBridge(8, 2);
            gateway.Send(8, 10);
            gateway.LevelsUntil(2, 10);

            gateway.Send(9, 11);
            // Sequence is read before this call. For example, if 10 went out as n and 11 as n+1,
            // this packet carries n-2, behind the last number accepted for universe 8.
            gateway.Send(8, 12, sequenceNumber: (byte)(gateway.Sequence - 3));
            gateway.Send(8, 13, startCode: 0x17);
            // A nonzero sync address holds the data for a synchronization packet that is never
            // sent.
            gateway.Send(8, 14, sync: 20);
            gateway.Send(8, 15);
            // Distinct yielding only 15 shows that none of the four packets before it produced a
            // frame, not even one repeating 10.
            Assert.Equal(new byte[] { 15 }, gateway.LevelsUntil(2, 15).Distinct());

            // Once the bridge is cleared, 16 on universe 8 must not reach port 2; bridging
            // universe 9 and sending 17 gives a level to read up to.
            gateway.Client.ClearDmxBridge(8);
            gateway.Send(8, 16);
            gateway.Client.CreateDmxBridge(9, 2);
            gateway.Send(9, 17);
            Assert.DoesNotContain((byte)16, gateway.LevelsUntil(2, 17));
        }

        [Fact]
        public void HigherPrioritySourceWinsThePort()
        {
            Guid low = Guid.NewGuid(), high = Guid.NewGuid();
            gateway.Client.CreateDmxBridge(5, 3);
            // Both sources send on universe 5, bridged to port 3; they share the fixture's
            // counter, which rises for each packet.
            gateway.Send(5, 200, priority: 100, source: low);
            gateway.Send(5, 20, priority: 150, source: high);
            // Waiting for 20 lets the higher priority source take the port before the pair of
            // levels that is checked.
            gateway.LevelsUntil(3, 20);
            gateway.Send(5, 210, priority: 100, source: low);
            gateway.Send(5, 21, priority: 150, source: high);
            // Up to 21, the lower priority source's 210 never comes out.
            Assert.DoesNotContain((byte)210, gateway.LevelsUntil(3, 21));
        }

        [Fact]
        public void RdmListsTheEndpointsSetsTheUniverseOfOneAndReportsItsDeviceListChange()
        {
            // Packets go straight to the bridge's ProcessPacket, as if from a controller on
            // loopback at the RDMnet port; no socket carries them.
            var controller = new RdmEndPoint(new IPEndPoint(IPAddress.Loopback, RdmNetSocket.RdmNetPort), 0);
            var list = (global::Acn.Rdm.Packets.Net.EndpointList.Reply)gateway.Gateway.DmxBridge.ProcessPacket(controller, new RdmRawPacket(RdmCommands.GetCommand, RdmParameters.EndpointList));
            Assert.Equal(new short[] { 1, 2, 3, 4 }, list.EndpointIDs);

            // Setting endpoint 4 to universe 12 creates a bridge: the read-back shows 12, and a
            // level on universe 12 then comes out of port 4.
            Assert.IsType<EndpointToUniverse.SetReply>(gateway.Gateway.DmxBridge.ProcessPacket(controller, new EndpointToUniverse.Set { EndpointID = 4, UniverseNumber = 12 }));
            var reply = (EndpointToUniverse.GetReply)gateway.Gateway.DmxBridge.ProcessPacket(controller, new EndpointToUniverse.Get { EndpointID = 4 });
            Assert.Equal(12, reply.UniverseNumber);
            gateway.Send(12, 44);
            gateway.LevelsUntil(4, 44);

            var change = (global::Acn.Rdm.Packets.Net.EndpointDeviceListChange.Reply)gateway.Gateway.DmxBridge.ProcessPacket(controller, new global::Acn.Rdm.Packets.Net.EndpointDeviceListChange.Get { EndpointID = 4 });
            // The reply names endpoint 4 and carries the bridge's current list change number.
            Assert.Equal(new[] { 4, gateway.Gateway.DmxBridge.EndpointDeviceListChangeNumber }, new[] { (int)change.EndpointID, change.ListChangeNumber });
        }

        /// <summary>A thread that reads the ports waits for a refresh (here the first, at Start) to end.</summary>
        [Fact]
        public void ThePortsAreNotReadWhileARefreshChangesThem()
        {
            // A bridge of its own, separate from the fixture's gateway.
            var bridge = new StreamingAcnToUsbExpert();
            bool? readDuringRefresh = null;
            bridge.OutputPortsChanged += (sender, e) =>
            {
                // The handler runs during the refresh; a reader thread reads FirstPort and gets 1
                // s to finish.
                var reader = new Thread(() => _ = bridge.FirstPort);
                reader.Start();
                // Join returns false while the reader still blocks; ?? keeps the result of the
                // first event only.
                readDuringRefresh = readDuringRefresh ?? reader.Join(1000);
            };
            // no Stop(): under Mono closing its hub and DMX clients over net.tcp waits out their close timeout
            bridge.Start();
            // Assert.False on a bool? also fails on null, so the event must also have been raised
            // during Start.
            Assert.False(readDuringRefresh);
        }
    }
}
