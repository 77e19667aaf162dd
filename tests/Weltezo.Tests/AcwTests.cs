/*
 * Tests the Weltezo.Acw library in process, over net.tcp on loopback, and against a throwaway
 * folder package feed. The event service test calls the service object directly and waits on a
 * TaskCompletionSource. The session manager and CITP tests host a small service on a port from
 * LocalTcp, drive it through the library's client classes, and abort the host in finally. The CITP
 * test waits on BlockingCollection takes with timeouts. The remaining tests check value types and
 * their TypeDescriptor converters: parsing, string round trips, packing and ordering.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using NuGet;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Ai.Events;
using Weltezo.Acw.Citp;
using Weltezo.Acw.Citp.Clients;
using Weltezo.Acw.Events;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Packages;
using Weltezo.Acw.Titan.Media;
using Xunit;

namespace Weltezo.Tests
{
    public class AcwTests
    {
        /// <summary>
        /// Binding a listener to port 0 makes the system pick a free loopback port; the listener is
        /// stopped at once so that the service host can bind the same port by number.
        /// </summary>
        static Uri LocalTcp(string path)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new Uri("net.tcp://localhost:" + port + "/" + path);
        }

        /// <summary>
        /// The hosts and the clients in these tests all use this binding, so both sides of each
        /// connection run with security switched off.
        /// </summary>
        static NetTcpBinding Tcp() => new NetTcpBinding(SecurityMode.None);

        class SurfaceFilter : IAcwEventFilter
        {
            /// <summary>
            /// The cast assumes that only surface events reach this filter; it lets every surface
            /// through except id 6.
            /// </summary>
            public bool AllowData(AcwEventData eventData) => ((TitanSurfaceEventData)eventData).SurfaceId != 6;
        }

        /// <summary>
        /// TrySetResult keeps only the first batch of surface changes and ignores later ones, and
        /// the test waits on Surfaces.Task for it.
        /// </summary>
        class MediaSubscriber : INotifyMediaEvents
        {
            public readonly TaskCompletionSource<List<TitanSurfaceEventData>> Surfaces = new TaskCompletionSource<List<TitanSurfaceEventData>>();
            public void OnTitanSurfaceChanged(AcwEventDataCollection<TitanSurfaceEventData> data) => Surfaces.TrySetResult(data.ToList());
            public void OnMediaUploadUpdate(AcwEventDataCollection<MediaUploadData> uploads) { }
            public void OnMediaUploadComplete(AcwEventDataCollection<MediaUploadData> uploads) { }
            public void OnMediaUploadCancelled(AcwEventDataCollection<MediaUploadData> uploads) { }
            public void OnEvent(MediaEvents id, AcwEventData eventData) { }
        }

        // In process: over net.tcp, Mono's WCF does not serialize the filter as the [ServiceKnownType] on Subscribe allows.
        [Fact]
        public void PublishedEventReachesSubscriberThroughItsFilter()
        {
            var service = new AcwEventsService<MediaEvents, IAcwEventFilter, INotifyMediaEvents>();
            var definition = new AcwEventDefinition<MediaEvents>(MediaEvents.SurfaceChanged, "Surface", "");
            definition.PublishFilter = new EventDataQueuePublishFilter<TitanSurfaceEventData>();
            definition.CallbackFilter = new MediaCallbackFilter();
            service.RegisterEvent(definition);
            var subscriber = new MediaSubscriber();
            // The SurfaceFilter given here decides which published surfaces this subscriber gets.
            service.Subscribe(MediaEvents.SurfaceChanged, subscriber, new SurfaceFilter(), "client", false);

            foreach (var id in new[] { 5, 6, 7 })
                service.Publish(MediaEvents.SurfaceChanged, new TitanSurfaceEventData(AcwSurfaceChangeType.Deleted, id));
            // The test waits for delivery only after Pulse, with up to 10 seconds for the batch to
            // arrive.
            service.Pulse();

            Assert.True(subscriber.Surfaces.Task.Wait(10000));
            // Of surfaces 5, 6 and 7 the filter holds back 6. The ids are sorted first, so the
            // test does not depend on the order of delivery.
            Assert.Equal(new[] { 5, 7 }, subscriber.Surfaces.Task.Result.Select(s => s.SurfaceId).OrderBy(i => i));
            // UploadUpdate was never registered, so Publish throws AcwEventNotFoundException
            // directly, while Subscribe throws it wrapped in a FaultException.
            Assert.Throws<AcwEventNotFoundException>(() => service.Publish(MediaEvents.UploadUpdate, new MediaUploadData()));
            Assert.Throws<FaultException<AcwEventNotFoundException>>(() => service.Subscribe(MediaEvents.UploadUpdate, subscriber, new SurfaceFilter(), "client", false));
        }

        /// <summary>
        /// WCF only accepts a service instance in the ServiceHost constructor when the service is
        /// marked InstanceContextMode.Single.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        class KeepAlive : IAcwServiceKeepAlive
        {
            public bool Ping() => true;
        }

        public class HubClient : AcwSessionClientBase<IAcwServiceKeepAlive>, IAcwServiceKeepAlive
        {
            public bool Ping() => Channel.Ping();
        }

        [Fact]
        public void SessionManagerConnectsToHubAndRaisesEveryHandler()
        {
            var address = LocalTcp("Hub");
            var host = new ServiceHost(new KeepAlive(), address);
            host.AddServiceEndpoint(typeof(IAcwServiceKeepAlive), Tcp(), "");
            host.Open();
            var manager = new AcwSessionManager<IAcwServiceKeepAlive, HubClient>(address.ToString(),
                new AcwClientDescription<IAcwServiceKeepAlive, HubClient>(Tcp(), ""), hub => hub.Ping());
            var errors = new List<Exception>();
            int connected = 0;
            manager.UnhandledException += (s, e) => errors.Add((Exception)e.ExceptionObject);
            // The first Connected handler throws. The asserts below check that the second handler
            // still runs once and that the exception reaches UnhandledException instead of
            // escaping Start.
            manager.Connected += (s, e) => throw new InvalidOperationException("first handler");
            manager.Connected += (s, e) => connected++;
            try
            {
                manager.Start(true);
                Assert.True(manager.IsHubConnected);
                Assert.Equal(CommunicationState.Opened, manager.ClientsState);
                Assert.Equal(1, connected);
                Assert.IsType<InvalidOperationException>(Assert.Single(errors));
            }
            finally
            {
                // The manager is disposed before the host is aborted, and both steps run even when
                // an assert fails.
                manager.Dispose();
                host.Abort();
            }
        }

        [Fact]
        public void DmxLineKeyKeepsNegativeUniverseAndParked()
        {
            // A negative universe is kept as it is and does not count as parked; only the Parked
            // value and DmxAssignment.Parked do.
            var key = new DmxLineKey(-2, ControlOutputSink.Media);
            Assert.False(key.IsParked);
            Assert.Equal(-2, key.Universe);
            Assert.Equal(ControlOutputSink.Media, key.Output);
            // ToString and TryParse round-trip the key, and == compares by value.
            Assert.True(DmxLineKey.TryParse(key.ToString(), out var parsed));
            Assert.True(parsed == key);

            Assert.Equal("Parked", DmxLineKey.Parked.ToString());
            Assert.True(DmxLineKey.TryParse("Parked", out parsed) && parsed.IsParked);
            Assert.True(new DmxLineKey(DmxAssignment.Parked).IsParked);
            // A universe that is not a number fails to parse, and so does an output name that is
            // not in ControlOutputSink.
            Assert.False(DmxLineKey.TryParse("Universe=x;Output=Dmx", out parsed));
            Assert.False(DmxLineKey.TryParse("Universe=1;Output=Nowhere", out parsed));
            // The save string puts the output name first, followed by the two constructor numbers:
            // "Dmx.0.5".
            Assert.Equal("Dmx.0.5", new DmxAssignment(0, 5).SaveString());
        }

        [Fact]
        public void AssignmentsOnDifferentOutputsSortTheSameWhateverTheirOrder()
        {
            var dmx = new DmxAssignment(0, 5, ControlOutputSink.Dmx);
            var media = new DmxAssignment(0, 1, ControlOutputSink.Media);
            // The Dmx assignment is the minimum even though its second number, 5, is larger than
            // 1, and the result is the same in either order, so the comparison does not rest on
            // that number alone.
            Assert.Equal(dmx, new[] { dmx, media }.Min());
            Assert.Equal(dmx, new[] { media, dmx }.Min());
        }

        [Fact]
        public void ColourAndGraphicIdConvertFromStrings()
        {
            // The string is read as alpha, red, green, blue: FF, 33, 66, 99 matches new
            // AcwColour(255, 0x33, 0x66, 0x99).
            var colour = (AcwColour)TypeDescriptor.GetConverter(typeof(AcwColour)).ConvertFrom("#FF336699");
            Assert.Equal("#FF336699", colour.ToString());
            Assert.Equal(new AcwColour(255, 0x33, 0x66, 0x99), colour);
            // Assert.Same shows that a string that does not parse gives the shared Empty instance
            // itself.
            Assert.Same(AcwColour.Empty, AcwColour.Parse("not a colour"));

            var id = TypeDescriptor.GetConverter(typeof(AcwGraphicId)).ConvertFrom("42");
            Assert.Equal(42, AcwGraphicId.ConvertToTitanId(id));
            // A default AcwGraphicId converts to Titan id 0.
            Assert.Equal(0, AcwGraphicId.ConvertToTitanId(new AcwGraphicId()));
        }

        [Fact]
        public void SurfaceLayerKeyPacksAndParses()
        {
            var key = new SurfaceLayerKey(3, 2, true);
            // Surface 3 lands in the upper 32 bits, and the layer index and flag share the low
            // word: 5 for layer 2 with true.
            Assert.Equal(0x300000005L, (long)key);
            Assert.True(SurfaceLayerKey.TryParse(key.ToString(), out var parsed));
            Assert.Equal(key, parsed);
            // Adding 4 moves the layer index from 2 to 6.
            Assert.Equal(6, (key + 4).LayerIndex);
            Assert.False(SurfaceLayerKey.TryParse("3:x:True", out parsed));
            // A failed TryParse still sets the out value, and it is the empty key.
            Assert.True(parsed.IsEmpty);

            var sources = new AcwVideoSourceList { new AcwVideoSource { Id = "a", StreamName = "NDI 1" } };
            var converter = TypeDescriptor.GetConverter(sources);
            // The list survives a round trip through its converter's string form.
            var back = (AcwVideoSourceList)converter.ConvertFrom(converter.ConvertToString(sources));
            Assert.Equal("NDI 1", back.Single().StreamName);
        }

        // the selection hub's side, as 040's AcwCitpHub derives it
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        class CitpHub : AcwPublisher<ICitpHubEvents>, ICitpHubPublisher
        {
            /// <summary>
            /// Every subscriber receives the selection through Publish, the sender included, as the
            /// test below expects.
            /// </summary>
            public void UpdateSelection(List<int> titanIds) => Publish(p => p.NewSelection(titanIds));
            void ICitpHubEvents.NewSelection(List<int> fixtureIds) { }
        }

        /// <summary>
        /// ConcurrencyMode.Multiple lets the hub call NewSelection back into the sender while its
        /// own UpdateSelection call is still waiting. With UseSynchronizationContext off, callbacks
        /// run on WCF's own threads.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        class CitpSubscriber : AcwSubscriberBase<ICitpHubPublisher>, ICitpHubEvents
        {
            /// <summary>
            /// A BlockingCollection lets the test wait for a callback with a timeout.
            /// </summary>
            public readonly BlockingCollection<List<int>> Selections = new BlockingCollection<List<int>>();
            public CitpSubscriber(EndpointAddress address) : base(address, Tcp()) { }
            public void NewSelection(List<int> fixtureIds) => Selections.Add(fixtureIds);
            public void Update(List<int> ids) => ConnectedChannel.UpdateSelection(ids);
            // Disconnect's UnSubscribe without its Close
            public void Leave() => ConnectedChannel.UnSubscribe();
        }

        [Fact]
        public void CitpSelectionReachesEachSubscriberOnceThroughHubUntilItUnsubscribes()
        {
            var address = LocalTcp("Citp/Hub");
            // AcwPublisher.Start relies on default endpoints, which Mono builds one binding per contract
            var host = new ServiceHost(typeof(CitpHub), address);
            host.AddServiceEndpoint(typeof(ICitpHubPublisher), Tcp(), "");
            host.Open();
            var sender = new CitpSubscriber(new EndpointAddress(address));
            var leaver = new CitpSubscriber(new EndpointAddress(address));
            try
            {
                // each Connect subscribes again on the open channel, as the poll renews the subscription
                for (var renewals = 0; renewals < 3; renewals++)
                {
                    sender.Connect();
                    leaver.Connect();
                }
                Assert.True(sender.IsAlive());
                sender.Update(new List<int> { 7, 9 });
                foreach (var client in new[] { sender, leaver })
                {
                    // Each client gets the selection once even after three Connects, so renewing a
                    // subscription does not add a second entry. The one-second TryTake that
                    // follows checks that no duplicate arrives.
                    Assert.True(client.Selections.TryTake(out var selection, 10000));
                    Assert.Equal(new[] { 7, 9 }, selection);
                    Assert.False(client.Selections.TryTake(out selection, 1000));
                }
                leaver.Leave();
                sender.Update(new List<int> { 8 });
                Assert.True(sender.Selections.TryTake(out var last, 10000));
                // After UnSubscribe the hub no longer calls the leaver; the sender still gets its
                // own update.
                Assert.False(leaver.Selections.TryTake(out last, 1000));
            }
            finally
            {
                // no Disconnect(): under Mono its Close over net.tcp waits out the close timeout
                host.Abort();
            }
        }

        [Fact]
        public void PackageManagerInstallsFromFolderFeed()
        {
            // A fresh temp folder keeps the feed and the install target apart from earlier runs.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var feed = Directory.CreateDirectory(Path.Combine(root, "feed")).FullName;
            var install = Directory.CreateDirectory(Path.Combine(root, "install")).FullName;
            // NuGet's PackageBuilder needs an id, version, description and at least one author
            // before it saves a package.
            var builder = new PackageBuilder { Id = "Demo.Module", Version = new SemanticVersion("1.2.0"), Description = "test" };
            builder.Authors.Add("test");
            var content = Path.Combine(root, "readme.txt");
            File.WriteAllText(content, "module");
            // readme.txt is found relative to root and placed under the package's content folder.
            builder.PopulateFiles(root, new[] { new ManifestFile { Source = "readme.txt", Target = "content" } });
            // A folder feed finds packages by file name, so the name follows the id.version.nupkg
            // pattern.
            using (var stream = File.Create(Path.Combine(feed, "Demo.Module.1.2.0.nupkg")))
                builder.Save(stream);

            var manager = new AcwPackageManager(feed, "Demo.Module", install, null);
            // The package's semantic version 1.2.0 is reported as the four-part Version 1.2.0.0.
            Assert.Equal(new[] { new Version(1, 2, 0, 0) }, manager.AvailableVersions);
            // Asking for a version that is not in the feed throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => manager.Update(new Version(9, 0)));
            manager.Update(new Version(1, 2, 0, 0));
            Assert.Equal(new Version(1, 2, 0, 0), manager.CurrentVersion);
            // The package is unpacked into a folder named after its id and version inside the
            // install directory.
            Assert.True(File.Exists(Path.Combine(install, "Demo.Module.1.2.0", "content", "readme.txt")));
            Directory.Delete(root, true);
        }
    }
}
