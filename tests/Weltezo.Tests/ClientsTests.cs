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
using Weltezo.Acw.Titan.Timeline.Events;
using Xunit;

namespace Weltezo.Tests
{
    public class ClientsTests
    {
        // the engine's side of ITimelineEvents: 002's events service with the timeline events registered,
        // each batching its data and calling back through TimelineCallbackFilter
        public class TimelineEventsService : AcwEventsService<TimelineEvents, IAcwEventFilter, INotifyTimelineEvents>, ITimelineEvents
        {
            public TimelineEventsService()
            {
                Register<TimelineChangedData>(TimelineEvents.TimelineChanged);
                Register<TimelineTriggerGroupChangedData>(TimelineEvents.TimelineTrackTriggerGroupChanged);
            }

            void Register<T>(TimelineEvents id) where T : AcwEventData
            {
                var definition = new AcwEventDefinition<TimelineEvents>(id, id.ToString(), "");
                definition.PublishFilter = new EventDataQueuePublishFilter<T>();
                definition.CallbackFilter = new TimelineCallbackFilter();
                RegisterEvent(definition);
            }

            // Mono's WCF does not carry the filter over the wire: the client sends none and gets every event
            void IAcwEvents<TimelineEvents, IAcwEventFilter>.Subscribe(TimelineEvents id, IAcwEventFilter filter, string clientId, bool master)
                => Subscribe(id, OperationContext.Current.GetCallbackChannel<INotifyTimelineEvents>(), filter ?? new AcwAllowAllEventFilter(), clientId, master);
        }

        [Fact]
        public void TimelineEventsReachTheClientsEventsOverTcpMergedByKey()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = new Uri("net.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/Titan/Timeline/Events");
            listener.Stop();
            var host = new ServiceHost(typeof(TimelineEventsService), address);
            host.AddServiceEndpoint(typeof(ITimelineEvents), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            var client = new TimelineEventsClient(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
            var changed = new TaskCompletionSource<List<TimelineChangedData>>();
            var groups = new TaskCompletionSource<List<TimelineTriggerGroupChangedData>>();
            client.TimelineChanged += (s, e) => changed.TrySetResult(e.TimelineStates.ToList());
            client.TimelineTrackTriggerGroupChanged += (s, e) => groups.TrySetResult(e.TriggerGroupStates.ToList());
            try
            {
                Assert.True(client.ConnectChannel());
                client.Subscribe(TimelineEvents.TimelineChanged, null, "client", false);
                client.Subscribe(TimelineEvents.TimelineTrackTriggerGroupChanged, null, "client", false);

                // two changes to timeline 3 of one kind share a key: the later replaces the earlier
                var engine = new TimelineEventsService();
                engine.Publish(TimelineEvents.TimelineChanged, new TimelineChangedData(AcwTimelineChangeType.PropertyChanged, 3, "Legend", 0, AcwClientId.Empty));
                engine.Publish(TimelineEvents.TimelineChanged, new TimelineChangedData(AcwTimelineChangeType.PropertyChanged, 3, "FaderLevel", 0.5f, new AcwClientId("desk")));
                engine.Publish(TimelineEvents.TimelineChanged, new TimelineChangedData(AcwTimelineChangeType.Deleted, 3, null, 0, AcwClientId.Empty));
                engine.Publish(TimelineEvents.TimelineTrackTriggerGroupChanged, new TimelineTriggerGroupChangedData(AcwTimelineChangeType.Created, 3, 1, 8, null));
                engine.Pulse();

                Assert.True(changed.Task.Wait(10000));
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
        public void HandlesClientRaisesOneReleasedHandle()
        {
            var client = new HandlesClient();
            var released = new TaskCompletionSource<HandleReleasedEventArgs>();
            client.HandleReleased += (s, e) => released.TrySetResult(e);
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
            var serializer = new DataContractSerializer(typeof(AcwAppliedProgrammerPalettes));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, sent);
            stream.Position = 0;
            var palettes = (AcwAppliedProgrammerPalettes)serializer.ReadObject(stream);
            Assert.True(palettes.DoesProgrammerHavePaletteApplied(1, 5));
            Assert.False(palettes.DoesProgrammerHavePaletteApplied(1, 6));
            Assert.False(palettes.DoesProgrammerHavePaletteApplied(2, 4));

            var roles = new FixtureRoleInformation();
            var other = new FixtureRoleInformation();
            other.Add(7, AcwFixtureRole.NoRole);
            roles.AddFromSource(other);
            Assert.Throws<ArgumentException>(() => roles.AddFromSource(other));
            roles.GetFixtureRole(9, out AcwFixtureRole role);
            Assert.Equal(AcwFixtureRole.NoRole, role);
        }
    }
}
