/*
 * Tests the client side of the engine's event and handle contracts, plus two data types used by
 * the clients. Each event test hosts an EventsService subclass on a loopback net.tcp endpoint
 * through Host, connects the matching client and subscribes to both events with no filter. It then
 * publishes through a separately constructed instance of the same service, pulses it, and waits up
 * to ten seconds on TaskCompletionSources that the client's events complete. The remaining tests
 * call the handles client's notification interface directly, round-trip applied palettes through
 * DataContractSerializer, and merge fixture role tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.PioneerDJ.Events;
using Weltezo.Acw.Titan.Timeline.Events;
using LXProtocols.TCNet;
using Xunit;

namespace Weltezo.Tests
{
    public class ClientsTests
    {
        // the engine's side of an event service: 002's events service with its events registered, each batching
        // its data and calling back through the contract's callback filter
        public class EventsService<TId, TNotify> : AcwEventsService<TId, IAcwEventFilter, TNotify>, IAcwEvents<TId, IAcwEventFilter>
            where TId : IComparable where TNotify : IAcwEventNotify<TId>
        {
            /// <summary>
            /// Subclass constructors call this, so every service instance has its events registered
            /// before it is hosted or published through. The event id is also its name through
            /// ToString, and the third argument is empty. Each event gets its own publish filter,
            /// typed to that event's data class.
            /// </summary>
            protected void Register<T>(TId id, ICallbackFilter<TId> callbackFilter) where T : AcwEventData
            {
                var definition = new AcwEventDefinition<TId>(id, id.ToString(), "");
                definition.PublishFilter = new EventDataQueuePublishFilter<T>();
                definition.CallbackFilter = callbackFilter;
                RegisterEvent(definition);
            }

            // Mono's WCF does not carry the filter over the wire: the client sends none and gets every event
            void IAcwEvents<TId, IAcwEventFilter>.Subscribe(TId id, IAcwEventFilter filter, string clientId, bool master)
                => Subscribe(id, OperationContext.Current.GetCallbackChannel<TNotify>(), filter ?? new AcwAllowAllEventFilter(), clientId, master);
        }

        public class TimelineEventsService : EventsService<TimelineEvents, INotifyTimelineEvents>, ITimelineEvents
        {
            public TimelineEventsService()
            {
                Register<TimelineChangedData>(TimelineEvents.TimelineChanged, new TimelineCallbackFilter());
                Register<TimelineTriggerGroupChangedData>(TimelineEvents.TimelineTrackTriggerGroupChanged, new TimelineCallbackFilter());
            }
        }

        public class PioneerDJEventsService : EventsService<PioneerDJEvents, INotifyPioneerDJEvents>, IPioneerDJEvents
        {
            public PioneerDJEventsService()
            {
                Register<PioneerDJPlayerData>(PioneerDJEvents.PlayerUpdate, new PioneerDJCallbackFilter());
                Register<PioneerDJPlayHeadData>(PioneerDJEvents.PlayHead, new PioneerDJCallbackFilter());
            }
        }

        // hosts TService's TContract over net.tcp on a free loopback port
        static ServiceHost Host<TService, TContract>(string path, out EndpointAddress address)
        {
            // Port 0 makes the OS pick a free loopback port. The listener only reads that port and
            // is stopped at once so that the ServiceHost can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var uri = new Uri("net.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + path);
            listener.Stop();
            var host = new ServiceHost(typeof(TService), uri);
            // The host and the clients both use NetTcpBinding with SecurityMode.None, and the
            // bindings must match to connect. The empty relative address puts the endpoint at the
            // base URI itself.
            host.AddServiceEndpoint(typeof(TContract), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            // The caller gets the same URI through the out parameter, so the client dials exactly
            // the endpoint opened here.
            address = new EndpointAddress(uri);
            return host;
        }

        [Fact]
        public void TimelineEventsReachTheClientsEventsOverTcpMergedByKey()
        {
            var host = Host<TimelineEventsService, ITimelineEvents>("/Titan/Timeline/Events", out var address);
            var client = new TimelineEventsClient(new NetTcpBinding(SecurityMode.None), address);
            var changed = new TaskCompletionSource<List<TimelineChangedData>>();
            var groups = new TaskCompletionSource<List<TimelineTriggerGroupChangedData>>();
            // TrySetResult keeps only the first batch delivered. Any later callback returns false
            // instead of throwing on a task that is already completed.
            client.TimelineChanged += (s, e) => changed.TrySetResult(e.TimelineStates.ToList());
            client.TimelineTrackTriggerGroupChanged += (s, e) => groups.TrySetResult(e.TriggerGroupStates.ToList());
            try
            {
                // ConnectChannel reports success as a bool. Both subscriptions must be in place
                // before anything is published.
                Assert.True(client.ConnectChannel());
                // The null filter is replaced on the service side by AcwAllowAllEventFilter.
                client.Subscribe(TimelineEvents.TimelineChanged, null, "client", false);
                client.Subscribe(TimelineEvents.TimelineTrackTriggerGroupChanged, null, "client", false);

                // two changes to timeline 3 of one kind share a key: the later replaces the earlier
                var engine = new TimelineEventsService();
                // Timeline 3 gets two PropertyChanged changes, Legend and then FaderLevel at 0.5
                // from client "desk", plus one Deleted change. The expected batch has two items:
                // the FaderLevel change and the Deleted one.
                engine.Publish(TimelineEvents.TimelineChanged, new TimelineChangedData(AcwTimelineChangeType.PropertyChanged, 3, "Legend", 0, AcwClientId.Empty));
                engine.Publish(TimelineEvents.TimelineChanged, new TimelineChangedData(AcwTimelineChangeType.PropertyChanged, 3, "FaderLevel", 0.5f, new AcwClientId("desk")));
                engine.Publish(TimelineEvents.TimelineChanged, new TimelineChangedData(AcwTimelineChangeType.Deleted, 3, null, 0, AcwClientId.Empty));
                // The fourth argument, 8, is the TriggerGroupId asserted below.
                engine.Publish(TimelineEvents.TimelineTrackTriggerGroupChanged, new TimelineTriggerGroupChangedData(AcwTimelineChangeType.Created, 3, 1, 8, null));
                // All four publishes come before the single Pulse, so each event's batch holds its
                // whole set of changes when it goes out.
                engine.Pulse();

                // Wait returns false on timeout, so a callback that never arrives fails the
                // assertion after ten seconds instead of hanging the run.
                Assert.True(changed.Task.Wait(10000));
                // Sorting by ChangeType makes the check independent of the order inside the batch.
                // The expected array assumes PropertyChanged sorts before Deleted.
                var timeline = changed.Task.Result.OrderBy(d => d.ChangeType).ToList();
                Assert.Equal(new[] { AcwTimelineChangeType.PropertyChanged, AcwTimelineChangeType.Deleted }, timeline.Select(d => d.ChangeType).ToArray());
                Assert.Equal("FaderLevel", timeline[0].PropertyId);
                Assert.Equal(0.5f, timeline[0].TimelineLevel);
                Assert.Equal(new AcwClientId("desk"), timeline[0].ClientId);
                Assert.True(groups.Task.Wait(10000));
                Assert.Equal(8, Assert.Single(groups.Task.Result).TriggerGroupId);
            }
            finally
            {
                host.Abort(); // the client is not disposed: Mono's duplex close waits out its timeout
            }
        }

        [Fact]
        public void PioneerDJPlayerAndPlayHeadEventsReachTheirClientEventsOverTcp()
        {
            var host = Host<PioneerDJEventsService, IPioneerDJEvents>("/Titan/PioneerDJ/Events", out var address);
            var client = new PioneerDJEventsClient(new NetTcpBinding(SecurityMode.None), address);
            var players = new TaskCompletionSource<List<PioneerDJPlayerData>>();
            var playHeads = new TaskCompletionSource<List<PioneerDJPlayHeadData>>();
            client.PlayerDataChanged += (s, e) => players.TrySetResult(e.PlayerData.ToList());
            client.PlayHeadChanged += (s, e) => playHeads.TrySetResult(e.PlayHeadData.ToList());
            try
            {
                // Same connect-then-subscribe order as the timeline test, on the PioneerDJ
                // contract.
                Assert.True(client.ConnectChannel());
                client.Subscribe(PioneerDJEvents.PlayerUpdate, null, "client", false);
                client.Subscribe(PioneerDJEvents.PlayHead, null, "client", false);

                // deck 2's player data is keyed by the deck: the later track replaces the earlier
                var engine = new PioneerDJEventsService();
                // Deck 2 is published twice: first with only TrackName "Intro", then with the full
                // constructor carrying "Second" and one beat. The single player asserted below is
                // the second one.
                engine.Publish(PioneerDJEvents.PlayerUpdate, new PioneerDJPlayerData(2) { TrackName = "Intro" });
                // A one-item beat list, so the test also checks that the beat type survives the
                // wire.
                var beats = new[] { new AcwBeatData(1, BeatTypes.DuBeat, TimeSpan.FromMilliseconds(480)) };
                engine.Publish(PioneerDJEvents.PlayerUpdate, new PioneerDJPlayerData(2, "Second", "Artist", 124, TimeSpan.FromMinutes(5), null, null, true, DeckState.Unknown, beats, false));
                // The play head for deck 2 at three seconds, the CurrentTime checked below.
                engine.Publish(PioneerDJEvents.PlayHead, new PioneerDJPlayHeadData(2, TimeSpan.FromSeconds(3)));
                engine.Pulse();

                Assert.True(players.Task.Wait(10000));
                var player = Assert.Single(players.Task.Result);
                Assert.Equal("Second", player.TrackName);
                Assert.Equal(BeatTypes.DuBeat, Assert.Single(player.BeatData).BeatType);
                Assert.True(playHeads.Task.Wait(10000));
                Assert.Equal(TimeSpan.FromSeconds(3), Assert.Single(playHeads.Task.Result).CurrentTime);
            }
            finally
            {
                host.Abort();
            }
        }

        [Fact]
        public void HandlesClientRaisesOneReleasedHandle()
        {
            // This client is built with no binding or connection. The notification is invoked
            // through its explicit interface, and the event is awaited with a timeout in case it
            // is raised on another thread.
            var client = new HandlesClient();
            var released = new TaskCompletionSource<HandleReleasedEventArgs>();
            client.HandleReleased += (s, e) => released.TrySetResult(e);
            // The third constructor argument, 12, is the TitanId asserted below.
            var handle = new AcwHandle(new AcwHandleLocation("Playbacks", 0, 1), "Playback", 12, new Dictionary<string, string>());

            ((IHandlesNotifications)client).OnHandleReleased(handle, "Playbacks", new AcwClientId("desk"), true);

            Assert.True(released.Task.Wait(10000));
            Assert.Equal(12, released.Task.Result.Handle.TitanId);
            Assert.Equal("Playbacks", released.Task.Result.ShowSection);
            Assert.True(released.Task.Result.Deleted);
        }

        [Fact]
        public void AppliedPalettesAnswerPerProgrammerAfterTheWireAndRolesPerFixture()
        {
            var sent = new AcwAppliedProgrammerPalettes();
            sent.PaletteIds[1] = new List<int> { 4, 5 };
            // The palettes go through a serialize/deserialize round trip first, so the lookups
            // below run on the copy that came off the wire.
            var serializer = new DataContractSerializer(typeof(AcwAppliedProgrammerPalettes));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, sent);
            stream.Position = 0;
            var palettes = (AcwAppliedProgrammerPalettes)serializer.ReadObject(stream);
            // Programmer 1 holds palettes 4 and 5, so (1, 5) is true and (1, 6) is false.
            // Programmer 2 has no entry, so (2, 4) is false even though palette 4 is applied on
            // programmer 1.
            Assert.True(palettes.DoesProgrammerHavePaletteApplied(1, 5));
            Assert.False(palettes.DoesProgrammerHavePaletteApplied(1, 6));
            Assert.False(palettes.DoesProgrammerHavePaletteApplied(2, 4));

            var roles = new FixtureRoleInformation();
            var other = new FixtureRoleInformation();
            other.Add(7, AcwFixtureRole.NoRole);
            // The first merge copies fixture 7 into the empty roles table. Merging the same source
            // again meets fixture 7 already present and throws ArgumentException.
            roles.AddFromSource(other);
            Assert.Throws<ArgumentException>(() => roles.AddFromSource(other));
            // Fixture 9 was never added, yet the role reported for it is NoRole.
            roles.GetFixtureRole(9, out AcwFixtureRole role);
            Assert.Equal(AcwFixtureRole.NoRole, role);
        }
    }
}
