/*
 * Tests of the CITP service end to end. A multicast peer sees the console announce itself. A
 * visualiser that announces its TCP port is connected to, is sent the engine's patch, and
 * exchanges fixture selections through the WCF hub. A temporary personality library and mapping
 * file then drive layer lookup, the media broker and patch selection. Tests that touch the hub or
 * engine use fixed localhost net.tcp addresses, and the mapping tests change a machine registry
 * value that they restore afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using Citp.Packets;
using Citp.Packets.CaEx;
using Citp.Packets.Msex;
using Citp.Packets.PInf;
using Citp.Packets.SDmx;
using Citp.Sockets;
using Microsoft.Win32;
using TitanEngineService;
using Weltezo.Acw;
using Weltezo.Acw.Citp.Clients;
using Weltezo.Citp;
using Weltezo.Citp.ActiveFixture;
using Weltezo.Citp.Brokers;
using Weltezo.Citp.PersonalityMapping;
using Xunit;

namespace Weltezo.Tests
{
    public class CitpTests
    {
        [Fact]
        public void ServiceAnnouncesTheConsoleToACitpPeerOnThisMachine()
        {
            var seen = new TaskCompletionSource<CitpPInfPeerLocation>();
            using (var peer = new CitpMulticastSocket())
            using (var controller = new CitpController())
            {
                peer.NewPacket += (s, e) =>
                {
                    if (e.Packet is CitpPInfPeerLocation location && location.Type == "LightingConsole")
                        seen.TrySetResult(location);
                };
                peer.Open(IPAddress.Loopback);
                controller.Start();

                // Waits up to ten seconds for a location packet whose type is "LightingConsole".
                Assert.True(seen.Task.Wait(10000));
                Assert.Equal("Weltezo Titan", seen.Task.Result.Name);
                // The console announces port 0; the next test shows that the console opens the TCP
                // connection to a peer itself.
                Assert.Equal(0, seen.Task.Result.ListeningTCPPort);
            }
        }

        /// <summary>
        /// Callbacks run on WCF threads instead of waiting for a synchronisation context, so the
        /// test thread can block on Selections while they arrive.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        class HubSubscriber : ICitpHubEvents
        {
            public readonly BlockingCollection<List<int>> Selections = new BlockingCollection<List<int>>();
            public void NewSelection(List<int> fixtureIds) => Selections.Add(fixtureIds);
        }

        /// <summary>The console's end of a TCP connection (as the controller opens it) and the peer's end, started.</summary>
        static TcpClient Connect(out CitpClient peer, BlockingCollection<CitpPacket> received)
        {
            // Port 0 lets the system pick a free port; the listener accepts exactly one client and
            // is stopped once it has.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var console = new TcpClient();
            console.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            peer = new CitpClient(listener.AcceptTcpClient());
            listener.Stop();
            // The handler is attached before Start so that no packet from the peer is missed.
            peer.NewPacket += (s, e) => received.Add(e.Packet);
            peer.Start();
            return console;
        }

        static T Next<T>(BlockingCollection<CitpPacket> received) where T : CitpPacket
        {
            // Packets of other types are taken and discarded; each take waits up to ten seconds,
            // and a quiet queue throws a TimeoutException named after the wanted type.
            while (received.TryTake(out var packet, 10000))
                if (packet is T wanted)
                    return wanted;
            throw new TimeoutException(typeof(T).Name);
        }

        [Fact]
        public void VisualiserIsConnectedAndGetsTheEnginesPatchWhileSelectionsPassBothWaysThroughTheHub()
        {
            var received = new BlockingCollection<CitpPacket>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // the service's settings, as its App.config gives them (a test process reads no settings file)
            var settings = (ApplicationSettingsBase)typeof(CitpController).Assembly.GetType("Weltezo.Citp.Properties.Settings").GetProperty("Default").GetValue(null);
            // These addresses must match the engine host opened below and the hub channel that the
            // test creates.
            settings["TitanAddress"] = "net.tcp://localhost:18790/Titan/";
            settings["CitpHubAddress"] = "net.tcp://localhost:18791/Citp/Hub";
            var engine = new TitanEngineHost("net.tcp://localhost:18790/Titan/", null);
            engine.Open();
            var console = new HubSubscriber();
            var controller = new CitpController();
            try
            {
                using (var peer = new CitpMulticastSocket())
                {
                    controller.Start();
                    peer.Open(IPAddress.Loopback);
                    // the visualiser announces its TCP port until the console connects to it
                    var location = new CitpPInfPeerLocation { Name = "Visualiser", Type = "Visualizer", State = "Running", ListeningTCPPort = (ushort)((IPEndPoint)listener.LocalEndpoint).Port };
                    var accepted = listener.AcceptTcpClientAsync();
                    // Resends the location about once a second, up to twenty times, until the
                    // controller's connection is accepted.
                    for (var tries = 0; tries < 20 && !accepted.Wait(1000); tries++)
                        peer.BeginSend(location);
                    Assert.True(accepted.IsCompleted);
                    var visualiser = new CitpClient(accepted.Result);
                    visualiser.NewPacket += (s, e) => received.Add(e.Packet);
                    visualiser.Start();
                    // The console names itself before any request is answered.
                    Assert.Equal("Titan Emulator", Next<CitpPInfPeerName>(received).Name);

                    visualiser.BeginSend(new CaExFixtureListRequest());
                    var patch = Next<CaExFixtureList>(received);
                    // The engine's patch has three fixtures of the same three-channel mode, so the
                    // addresses are consecutive: 0, 3, 6.
                    Assert.Equal(new uint[] { 1001, 1002, 1003 }, patch.Fixtures.Select(f => f.FixtureId).OrderBy(id => id));
                    Assert.All(patch.Fixtures, f => Assert.Equal(("Acme", "Spot", "Basic", 3), (f.ManufacturerName, f.FixtureName, f.ModeName, (int)f.ChannelCount)));
                    Assert.Equal(new ushort[] { 0, 3, 6 }, patch.Fixtures.Select(f => f.DMXAddress).OrderBy(a => a));

                    var hub = new DuplexChannelFactory<ICitpHubPublisher>(new InstanceContext(console), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:18791/Citp/Hub").CreateChannel();
                    hub.Subscribe();
                    visualiser.BeginSend(new CaExFixtureSelection { FixtureIds = new List<uint> { 1001, 1003 } });
                    // The visualiser's uint ids reach the hub subscriber as a list of ints in the
                    // same order.
                    Assert.True(console.Selections.TryTake(out var fromVisualiser, 10000));
                    Assert.Equal(new[] { 1001, 1003 }, fromVisualiser);

                    // the console's selection goes to the visualiser without the ids below 1
                    hub.UpdateSelection(new List<int> { 0, 1002 });
                    Assert.Equal(new uint[] { 1002 }, Next<CaExFixtureSelection>(received).FixtureIds);
                    visualiser.Dispose();
                }
            }
            finally
            {
                listener.Stop();
                engine.Abort();
                // under Mono closing the engine session's duplex clients waits out their close timeout (about a minute)
                Task.Run(() => controller.Dispose());
            }
        }

        const string LibraryKey = @"HKEY_LOCAL_MACHINE\Software\Weltezo\Titan\Libraries";

        /// <summary>
        /// A personality library folder (as the console's registry names it) with one media server
        /// personality and the CITP mapping file; restores the registry afterwards.
        /// </summary>
        static void WithMapping(Action<PersonalityManager> test)
        {
            // A fresh folder per run, so parallel or repeated runs do not share files.
            var folder = Path.Combine(Path.GetTempPath(), "citp-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            // One personality with two modes of the same attribute: Full with 20 channels and Lite
            // with 10.
            File.WriteAllText(Path.Combine(folder, "server.xml"), @"<Fixture Name=""Server"" ShortName=""Srv"" Company=""Media"">
  <Control><Attribute ID=""Clip"" Name=""Clip"" Group=""S""><Function ID=""1"" Name=""None"" Display=""'None'"" Dmx=""0~255"" /></Attribute></Control>
  <Mode Name=""Full"" Channels=""20""><Include><Attribute ID=""Clip"" ChannelOffset=""1"" Wheel=""1"" /></Include></Mode>
  <Mode Name=""Lite"" Channels=""10""><Include><Attribute ID=""Clip"" ChannelOffset=""1"" Wheel=""1"" /></Include></Mode>
</Fixture>");
            var mapping = Path.Combine(folder, "mapping.xml");
            // nameSearch is a regular expression, so "Server 4" matches and "Other" does not.
            // Layer A maps to Full and layer B to Lite, and the patch tests are tried in order,
            // with the default patch as the fallback.
            File.WriteAllText(mapping, @"<FixtureDefinitions>
  <Fixture nameSearch=""^Server"">
    <Personality>
      <Layer id=""11111111-1111-1111-1111-111111111111"" name=""A"" mode=""Full"" fileName=""server.xml"" />
      <Layer id=""22222222-2222-2222-2222-222222222222"" name=""B"" mode=""Lite"" fileName=""server.xml"" number=""2"" />
    </Personality>
    <Patch test=""l1 + l2 == 13""><Layer name=""Sum"" mode=""Full"" fileName=""server.xml"" /></Patch>
    <Patch test=""l2 == 5 || l1 == 7""><Layer name=""Either"" mode=""Lite"" fileName=""server.xml"" /></Patch>
    <Patch test=""l1 == 99"" default=""true""><Layer name=""Default"" mode=""Full"" fileName=""server.xml"" /></Patch>
  </Fixture>
  <ThumbNailInformation fileName=""server.xml""><Attribute ID=""Clip"" msexType=""Element"" /></ThumbNailInformation>
</FixtureDefinitions>");
            // Keeps the previous library path so that finally can put it back, or delete the value
            // when there was none.
            var before = Registry.GetValue(LibraryKey, "FixtureLibraryPath", null);
            Registry.SetValue(LibraryKey, "FixtureLibraryPath", folder);
            try
            {
                test(new PersonalityManager { Mapping = new FixtureDefinitionsLoader(mapping) });
            }
            finally
            {
                if (before != null)
                    Registry.SetValue(LibraryKey, "FixtureLibraryPath", before);
                else
                    Registry.LocalMachine.OpenSubKey(@"Software\Weltezo\Titan\Libraries", true).DeleteValue("FixtureLibraryPath");
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MediaServerLayersMapByPersonalityIdsInTheServersOrder()
        {
            WithMapping(manager =>
            {
                // The random Guid in the middle matches no layer and is skipped.
                var layers = manager.LookupLayerPersonalities("Server 4",
                    new List<Guid> { new Guid("22222222-2222-2222-2222-222222222222"), Guid.NewGuid(), new Guid("11111111-1111-1111-1111-111111111111") });

                // The order follows the server's list: B's id comes first, so B gets index 0 and
                // the Lite count of 10, and A gets index 1 with Full's 20.
                Assert.Equal(new[] { "B", "A" }, layers.Select(l => l.LayerName));
                Assert.Equal(new[] { 0, 1 }, layers.Select(l => l.LayerIndex));
                Assert.Equal(new[] { 10, 20 }, layers.Select(l => l.ChannelCount));
                // A server name that no nameSearch matches throws ApplicationException.
                Assert.Throws<ApplicationException>(() => manager.LookupLayerPersonalities("Other", new List<Guid>()));
            });
        }

        [Fact]
        public void MediaServerLayersBecomeActiveFixturesAndTheBrokerAnswersInTheSharedMsexVersion()
        {
            WithMapping(manager =>
            {
                var received = new BlockingCollection<CitpPacket>();
                var tcp = Connect(out var server, received);
                var session = new TitanSessionManager();
                session.Start();
                // as the controller registers a server that announced itself
                var broker = new CitpMediaBroker(tcp, session, null, manager) { Endpoint = new IPEndPoint(IPAddress.Loopback, CitpMulticastSocket.Port) };
                broker.ProcessPeerInformation(new CitpPInfPeerLocation { Name = "Server 4", Type = "MediaServer", ListeningTCPPort = 1 });
                try
                {
                    var information = new CitpMsexServerInformation { MsexVersion = CitpMsexVersions.Msex12Version, ProductName = "Server 4" };
                    // The server offers 1.2, 1.1 and 1.9; the broker's requests are expected in
                    // 1.1.
                    information.SupportedMsexVersions.AddRange(new[] { CitpMsexVersions.Msex11Version, new Version(1, 9) });
                    // Both layer sources name universe 2, channel 11, with A's and B's personality
                    // ids.
                    foreach (var source in new[] { "BSRE1.31/2/11/PersonalityID={11111111-1111-1111-1111-111111111111}",
                                                   "BSRE1.31/2/11/PersonalityID={22222222-2222-2222-2222-222222222222}" })
                        information.DmxLayers.Add(DmxLayer.Parse(source));
                    broker.ProcessPacket(information);

                    Assert.Equal(CitpMsexVersions.Msex11Version, Next<CitpMsexGetElementLibraryInformation>(received).MsexVersion);
                    // channel 11 is address 10; the second layer on the same address is parked
                    Assert.Equal(2, broker.Fixtures.Count());
                    var first = new FixtureId(broker.DeviceId, 0);
                    // Fixture 0 is layer A: universe 2, address 10, and Full's 20 channels.
                    Assert.Equal(new[] { 2, 10, 20 }, new[] { broker.Fixtures.GetDmxUniverse(first), broker.Fixtures.GetDMXAddress(first), broker.Fixtures.GetDMXChannelCount(first) });
                    Assert.True(new DmxAssignment(0, broker.Fixtures.GetDMXAddress(new FixtureId(broker.DeviceId, 1))).IsParked());

                    // the server's clips become functions of the element attribute (it names no updatedBy), and the personality completes
                    var clips = new CitpMsexMediaElementInformation { LibraryId = new CitpMsexLibraryId(1, 0, 0, 0) };
                    // A single clip at DMX value 1 of library 1.
                    clips.Elements.Add(new CitpMsexMediaElementInformation.MediaInformation { Number = 1, DmxRangeMin = 1, DmxRangeMax = 1, MediaName = "clips/intro.mov" });
                    broker.ProcessMediaElementInformation(clips);
                    // After the clip list is processed, the personality counts as complete and its
                    // saved xml contains the clip name.
                    Assert.True(broker.Fixtures.GetFixture(first).Personality.Complete);
                    Assert.Contains("intro.mov", broker.Fixtures.GetFixture(first).Personality.SaveXml());
                }
                finally
                {
                    broker.Dispose();
                    server.Dispose();
                    session.Dispose();
                }
            });
        }

        [Fact]
        public void MediaServerPatchPicksTheFirstMatchingTestOrTheDefault()
        {
            WithMapping(manager =>
            {
                // Builds one assignment per address at universe 0, so l1 and l2 are the first and
                // second addresses, and returns the single chosen layer name.
                string Patch(params int[] addresses) =>
                    manager.LookupLayerPatch("Server 4", addresses.Select(a => new DmxAssignment(0, a)).ToList()).Single().LayerName;

                // 6 + 7 = 13 passes the first test.
                Assert.Equal("Sum", Patch(6, 7));
                // 1 + 5 = 6 fails the sum, but l2 == 5 passes the second test.
                Assert.Equal("Either", Patch(1, 5));
                // 7 + 1 = 8 fails the sum, but l1 == 7 passes the second test.
                Assert.Equal("Either", Patch(7, 1));
                // 2 + 3 = 5, l2 is 3 and l1 is 2, so no test passes and the default patch is used
                // although its own test fails.
                Assert.Equal("Default", Patch(2, 3));
            });
        }
    }
}
