/*
 * Manages a session with a Titan server over WCF. The static constructor sets the XML reader
 * quotas to their maximum and reads this program's software version from the file version of the
 * assembly that defines ITitanHub. InitialiseClients registers one client description per service
 * contract. GetClient then uses that registration to build, configure, wire and connect a client.
 * The hub client is opened at EndpointUrl plus "Hub"; ProbeHub reads the server's device info,
 * checks version compatibility and requests full-mode access. Transaction tokens come from a
 * per-thread trace token when one is set, and AutoThreadTraceToken and SessionExtensions set and
 * clear that token around a using block.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Reflection;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Acw.Titan.PlaybackGroups.Events;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Timecode.Events;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.RDM;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Users;
using Weltezo.Acw.Titan.Shapes.Events;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.Session
{
    /// <summary>
    /// Abstract session base that adds Titan service clients, transaction tokens and server clock
    /// offset handling on top of AcwSessionManagerBase.
    /// </summary>
    public abstract class TitanWcfSession : AcwSessionManagerBase, ISessionConnection, ITitanSession
    {
        /// <summary>
        /// Runs once, before the first use of the type. Every quota is int.MaxValue, so readers
        /// built with Quota put no practical limit on depth, string, array or name table sizes. If
        /// the assembly lookup gives null, softwareVersion stays null and ProbeHub passes null to
        /// the compatibility check.
        /// </summary>
        static TitanWcfSession()
        {
            Quota = new XmlDictionaryReaderQuotas();
            Quota.MaxDepth = int.MaxValue;
            Quota.MaxStringContentLength = int.MaxValue;
            Quota.MaxArrayLength = int.MaxValue;
            Quota.MaxBytesPerRead = int.MaxValue;
            Quota.MaxNameTableCharCount = int.MaxValue;

            Assembly assembly = Assembly.GetAssembly(typeof(ITitanHub));
            if (assembly != null)
            {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(assembly.Location);
                softwareVersion = new Version(version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart);
            }
        }

        /// <summary>
        /// Base address of the server. The hub address is made by plain concatenation with "Hub",
        /// so any separator the hub path needs must already be at the end of this value.
        /// </summary>
        protected string endpointUrl;
        /// <summary>
        /// Binding passed to every client description in InitialiseClients except Streaming. It
        /// must be set before InitialiseClients runs, because each description receives the value
        /// it has at that moment.
        /// </summary>
        protected Binding CurrentBinding { get; set; }
        /// <summary>
        /// Binding used only for the Streaming client.
        /// </summary>
        protected Binding CurrentStreamedBinding { get; set; }
        protected static XmlDictionaryReaderQuotas Quota { get; set; }

        public override string EndpointUrl
        {
            get
            {
                return endpointUrl;
            }
        }

        // Release Version
        private static Version softwareVersion;
        /// <summary>
        /// Backing field for ServerInfo, filled by ProbeHub from the hub's DeviceInfo.
        /// </summary>
        protected AcwTitanNetServerInformation deviceInfo;
       
        /// <summary>
        /// Cache for CreatePropertyEditToken. lastProperty is compared only while lastToken is
        /// non-null, so a stale lastProperty after a clear is harmless.
        /// </summary>
        AcwTransactionToken lastToken;
        Tuple<int, string> lastProperty;

        /// <summary>
        /// Registers each contract with its client class and a relative endpoint name, plus a
        /// callback events interface when a third type argument is given. A contract not registered
        /// here has no entry for GetClient to look up.
        /// </summary>
        public void InitialiseClients()
        {
            RegisterClient(new AcwClientDescription<ICueLibrary, CueLibraryClient>(CurrentBinding, "CueLibrary"));
            RegisterClient(new AcwClientDescription<ILivePlayback, LivePlaybackClient>(CurrentBinding, "LivePlayback"));
            RegisterClient(new AcwClientDescription<IPlaybackEvents, PlaybackEventsClient, INotifyPlaybackEventsEvents>(CurrentBinding, "Playbacks/Events"));
            RegisterClient(new AcwClientDescription<IPaletteLibrary, PaletteLibraryClient>(CurrentBinding, "PaletteLibrary"));
            RegisterClient(new AcwClientDescription<IPlaybackGroups, PlaybackGroupsClient>(CurrentBinding, "PlaybackGroups"));
            RegisterClient(new AcwClientDescription<IPlaybackGroupEvents, PlaybackGroupEventsClient>(CurrentBinding, "PlaybackGroups/Events"));
            RegisterClient(new AcwClientDescription<IFixtures, FixturesClient>(CurrentBinding, "Fixtures"));
            RegisterClient(new AcwClientDescription<IFixtureEvents, FixtureEventsClient, INotifyFixtureEventsEvents>(CurrentBinding, "Fixtures/Events"));
            RegisterClient(new AcwClientDescription<IProgrammer, ProgrammerClient>(CurrentBinding, "Programmer"));
            RegisterClient(new AcwClientDescription<IIntensityMasters, IntensityMastersClient>(CurrentBinding, "IntensityMasters"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.IntensityMasters.Events.IMasterEvents, MasterEventsClient, Weltezo.Acw.Titan.Clients.INotifyMasterEventsEvents>(CurrentBinding, "Master/Events"));
            RegisterClient(new AcwClientDescription<IShow, ShowSection, IShowSectionEvents>(CurrentBinding, "Show"));
            RegisterClient(new AcwClientDescription<IGroups, GroupsClient>(CurrentBinding, "Groups"));
            RegisterClient(new AcwClientDescription<IShapeLibrary, ShapeLibraryClient>(CurrentBinding, "ShapeLibrary"));
            RegisterClient(new AcwClientDescription<IShapeEvents, ShapeEventsClient, INotifyShapeEventsEvents>(CurrentBinding, "ShapeLibrary/Events"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.Shapes.IKeyFrameShapesEvents, KeyFrameShapesEventsClient, INotifyKeyFrameShapesEventsEvents>(CurrentBinding, "KeyFrameShapes/Events"));
            RegisterClient(new AcwClientDescription<ICurveLibrary, CurveLibraryClient>(CurrentBinding, "CurveLibrary"));
            RegisterClient(new AcwClientDescription<ITimecode, TimecodeClient, ITimecodeUpdateEvents>(CurrentBinding, "Timecode"));
            RegisterClient(new AcwClientDescription<ITimecodeEvents, TimecodeEventsClient, INotifyTimecodeEventsEvents>(CurrentBinding, "Timecode/Events"));
            RegisterClient(new AcwClientDescription<IActiveFixture, ActiveFixtureClient, IActiveFixtureUpdateEvents>(CurrentBinding, "ActiveFixture"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.IMediaServer, MediaServerClient>(CurrentBinding, "MediaServer"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Ai.Events.IMediaEvents, MediaEventsClient, INotifyMediaEventsEvents>(CurrentBinding, "Media/Events"));
            RegisterClient(new AcwClientDescription<IDmx, DmxClient, IDfeStateNotificationEvents>(CurrentBinding, "Dmx"));
            RegisterClient(new AcwClientDescription<IDmxEvents, DmxEventsClient, INotifyDmxEventsEvents>(CurrentBinding, "Dmx/Events"));
            RegisterClient(new AcwClientDescription<IIcons, IconsClient>(CurrentBinding, "Icons"));
            RegisterClient(new AcwClientDescription<IUndo, UndoClient, IUndoNotificationsEvents>(CurrentBinding, "Undo"));
            RegisterClient(new AcwClientDescription<IPixelMapper, PixelMapperClient>(CurrentBinding, "PixelMapper"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.PixelMapper.IPixelMapperEvents, PixelMapperEventsClient, INotifyPixelMapperEventsEvents>(CurrentBinding, "PixelMapper/Events"));
            RegisterClient(new AcwClientDescription<IRdm, RdmClient>(CurrentBinding, "Rdm"));
            RegisterClient(new AcwClientDescription<IRdmEvents, RdmEventsClient, INotifyRdmEventsEvents>(CurrentBinding, "Rdm/Events"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.Handles.IHandles, HandlesClient, IHandlesNotificationsEvents>(CurrentBinding, "Handles"));
            RegisterClient(new AcwClientDescription<IEventLog, EventLogClient, IEventLogNotificationsEvents>(CurrentBinding, "EventLog"));
            RegisterClient(new AcwClientDescription<ISetList, SetListClient, ISetListStatusEvents>(CurrentBinding, "SetLists"));
            // The only registration that uses the streamed binding instead of CurrentBinding.
            RegisterClient(new AcwClientDescription<IStreaming, StreamingClient>(CurrentStreamedBinding, "Streaming"));
            RegisterClient(new AcwClientDescription<IGenericEntityStore, GenericEntityStoreClient, IGenericEntityNotificationsEvents>(CurrentBinding, "Entities"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.DistributedProperties.IDistributedProperties, DistributedPropertiesClient, IDistributedPropertiesNotificationsEvents>(CurrentBinding, "DistributedProperties"));
            RegisterClient(new AcwClientDescription<IUsers, UsersClient>(CurrentBinding, "Users"));
            RegisterClient(new AcwClientDescription<IPhysicalInformation,PhysicalInformationClient>(CurrentBinding, "PhysicalInformation"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.PhysicalInformation.Events.IPhysicalInformationEvents, PhysicalInformationEventsClient, INotifyPhysicalInformationEventsEvents>(CurrentBinding, "PhysicalInformation/Events"));
            RegisterClient(new AcwClientDescription<ITimeline, TimelineClient>(CurrentBinding, "Timeline"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.Timeline.Events.ITimelineEvents, Weltezo.Acw.Titan.Clients.TimelineEventsClient, INotifyTimelineEventsEvents>(CurrentBinding, "Timeline/Events"));
            RegisterClient(new AcwClientDescription<IPioneerDJ, PioneerDJClient>(CurrentBinding, "PioneerDJ"));
            RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.PioneerDJ.Events.IPioneerDJEvents, Weltezo.Acw.Titan.Clients.PioneerDJEventsClient, INotifyPioneerDJEventsEvents>(CurrentBinding, "PioneerDJ/Events"));
        }

        /// <summary>
        /// Looks up the registration for TContract and creates the client through its parameterless
        /// constructor; the cast fails if the registered type is not an
        /// AcwSessionClientBase&lt;TContract&gt;. The client is configured and its subscribe and
        /// unsubscribe actions are attached before ConnectClient, so they are in place when the
        /// connection opens. The adaptor is created before connecting, but if ConnectClient throws,
        /// no adaptor is returned.
        /// </summary>
        public TitanClientAdaptor<TContract, TCallbackEvents> GetClient<TContract, TCallbackEvents>(Action<TContract> subscribeEventsAction
                    , Action<TContract> unsubscribeEventsAction)
            where TContract : class
            where TCallbackEvents : class
        {
            var clientData = registeredClientTypes[typeof(TContract)];

            var client = (AcwSessionClientBase<TContract>)Activator.CreateInstance(clientData.ClientType);
            ConfigureClient(client, clientData);

            AttachClientEvents(client, subscribeEventsAction, unsubscribeEventsAction);

            var result = new TitanAcwClientAdaptor<TContract, TCallbackEvents>();
            result.ClientObject = client;

            ConnectClient(client);

            return result;
        }

        /// <summary>
        /// Overload for contracts without callbacks; it passes null for both event actions and uses
        /// INullInterface as the events type.
        /// </summary>
        public TitanClientAdaptor<TContract, INullInterface> GetClient<TContract>() 
            where TContract : class
        {
            return GetClient<TContract, INullInterface>(null, null);
        }

        public string SectionName { get; set; }
        public Version SectionVersion { get; set; }
        public AcwClientId ClientId { get; set; }
        public int CurrentUserId { get; set; }
        public AcwShowSectionRoles Role { get; set; }
        public event EventHandler Ping;
        public event EventHandler<NewMasterEventArgs> NewMaster;
        public event EventHandler<TerminateConnectionEventArgs> TerminateConnection;
        /// <summary>
        /// The as-cast yields null whenever HubClient is not an ITitanHub.
        /// </summary>
        public ITitanHub TitanHub { get { return HubClient as ITitanHub; } }
        /// <summary>
        /// True when either the service clients are open or the hub alone is connected.
        /// </summary>
        public bool IsContactable { get { return IsConnected || IsHubConnected; } }

        /// <summary>
        /// Re-raises the hub client's TerminateConnection on this session and keeps the hub's
        /// sender.
        /// </summary>
        private void titanHub_TerminateConnection(object sender, TerminateConnectionEventArgs e)
        {
            if (TerminateConnection != null)
                TerminateConnection(sender, e);
        }

        /// <summary>
        /// Builds the hub client on CurrentBinding and forwards its TerminateConnection through
        /// titanHub_TerminateConnection.
        /// </summary>
        protected override AcwSessionClientBase CreateHubClient()
        {
            var client = new TitanHubClient();
            client.ChannelBinding = CurrentBinding;
            client.Endpoint = new EndpointAddress(EndpointUrl + "Hub");
            client.TerminateConnection += titanHub_TerminateConnection;
            return client;
        }

        protected override void LogException(Exception e, TraceEventType traceEventType)
        {
            ExceptionManager.LogException(e, traceEventType);
        }

        /// <summary>
        /// Connects to the hub.
        /// </summary>
        protected override bool ProbeHub()
        {
            // Stamps the freshly read server info with this session's endpoint and its version
            // compatibility. A full-mode connect is requested only while the service clients are
            // already open; every non-Accepted state is reported with Rejected as the reason.
            // OnChanged runs in all cases, and the method always returns true.
            ServerInfo = TitanHub.DeviceInfo;
            ServerInfo.EndPointAddress = this.EndpointUrl;
            ServerInfo.IsMatchingSoftwareVersion = AcwVersionPolicy.IsCompatibleVersion(ServerInfo.SoftwareVersion, softwareVersion);
            if (ClientsState == CommunicationState.Opened)
            {
                AcwConnectionState state = TitanHub.Connect(ClientId, AcwDeviceMode.Full);
                if (state != AcwConnectionState.Accepted)
                {
                    if (TerminateConnection != null)
                        TerminateConnection(this, new TerminateConnectionEventArgs { Reason = AcwConnectionState.Rejected });
                }
            }
            OnChanged();
            return true;
        }

        /// <summary>
        /// Does nothing unless the hub is connected and the server accepts full mode; only then are
        /// the service clients connected. Unlike ProbeHub, a rejection here raises no event.
        /// </summary>
        public void FullConnect()
        {
            if (IsHubConnected)
            {
                AcwConnectionState state = TitanHub.Connect(ClientId, AcwDeviceMode.Full);
                if (state == AcwConnectionState.Accepted)
                {
                    ConnectClients();
                }
            }
        }

        public override void Disconnect()
        {
            // The hub is told first, and any exception is logged rather than rethrown, so
            // base.Disconnect still runs after a failed hub call.
            if (IsHubConnected)
            {
                try
                {
                    TitanHub.Disconnect(ClientId);
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                }
            }
            base.Disconnect();
        }

        public bool IsConnected { get { return ClientsState == CommunicationState.Opened; } }

        #region Scripting Token
        /// <summary>
        /// Clearing lastToken means the next CreatePropertyEditToken call starts a new transaction.
        /// While a thread token is set, it is returned as is, and description and system are
        /// ignored. A null description falls back to the context action description of
        /// Menus.ActionScript.
        /// </summary>
        public AcwTransactionToken CreateScriptToken(string description = null, bool system = false)
        {
            lastToken = null;

            if (traceToken != null)
                return traceToken;
            if (description == null)
                description = Menus.ActionScript.ContextActionDescription;
            return new AcwTransactionToken(ClientId, CurrentUserId, description) { System = system };
        }

        /// <summary>
        /// Creates a transaction tag token for property editing
        /// This allows changes to the same property to be tracked as a single unit
        /// </summary>
        /// <param name="titanId">The titan id of the entity being edited</param>
        /// <param name="propertyId">The id of the property being edited</param>
        /// <param name="description">Friendly name to appear in recording and history logs</param>
        /// <returns>The AcwTransactionToken that describes the transaction</returns>
        public AcwTransactionToken CreatePropertyEditToken(int titanId, string propertyId, string description = null)
        {
            // Consecutive edits of the same entity and property share one token. For example, two
            // calls with (12, "Name") return the same token, and a following call with (12,
            // "Colour") replaces it. CreateScriptToken clears lastToken before it is set again
            // here; if a thread token is active, that token becomes the cached one.
            var property = new Tuple<int, string>(titanId, propertyId);
            if (lastToken != null && lastProperty.Equals(property))
                return lastToken;

            lastProperty = property;
            lastToken = this.CreateScriptToken(description);
            return lastToken;
        }

        /// <summary>
        /// Clears any current transaction token. Automatically done if it is supressed (e.g. string edits)
        /// </summary>
        public void ClearPropertyEditScriptToken()
        {
            lastToken = null;
        }

            /// <summary>
            /// Same as CreateScriptToken, except that it never sets the System flag on the new
            /// token.
            /// </summary>
            public AcwTransactionToken CreateToken(string description = null)
        {
            lastToken = null;

            if (traceToken != null)
                return traceToken;
            if (description == null)
                description = Menus.ActionScript.ContextActionDescription;
            return new AcwTransactionToken(ClientId, CurrentUserId, description);
        }

        /// <summary>
        /// Returns AcwTransactionToken.Null on every call, whatever the description.
        /// </summary>
        public AcwTransactionToken CreateProgrammerToken(string description = null)
        {
            return AcwTransactionToken.Null;
        }

        /// <summary>
        /// ThreadStatic gives each thread its own slot, which starts as null, so a token set on one
        /// thread is never seen by another.
        /// </summary>
        [ThreadStatic]
        static AcwTransactionToken traceToken;

        public static bool HasThreadToken
        {
            get { return traceToken != null; }
        }

        /// <summary>
        /// Only one thread token may be active at a time; setting a second one throws instead of
        /// nesting.
        /// </summary>
        public static void SetThreadToken(AcwTransactionToken tracer)
        {
            if (traceToken != null)
                throw new InvalidOperationException("Trace already set");
            traceToken = tracer;
        }

        /// <summary>
        /// When tracer is not the stored token, the slot is still cleared before the exception, so
        /// the thread is not left holding a token after the mismatch.
        /// </summary>
        public static void ClearThreadToken(AcwTransactionToken tracer)
        {
            if (traceToken != tracer)
            {
                traceToken = null;
                throw new InvalidOperationException("Clearing the wrong token");
            }

            traceToken = null;
        }
        #endregion

        #region Network Time
        /// <summary>
        /// Return the current time on the server.
        /// </summary>
        /// <returns></returns>
        public DateTime GetServerTime()
        {
            	// Adds the offset to the current UTC time; with an offset of two seconds, a UTC
            	// time of 10:00:00 gives 10:00:02.
            	return DateTime.UtcNow + ServerTimeOffset;
        }

        /// <summary>
        /// Convert local computer time to the corresponding time on the Server.
        /// </summary>
        /// <param name="panelTimeStamp">The local machine time</param>
        /// <returns></returns>
        public DateTime ConvertLocalTimeToServerTime(DateTime panelTimeStamp)
        {
            // The offset is added as is, with no conversion of the timestamp's Kind, so a local
            // time value gets the same shift as a UTC one.
            return panelTimeStamp + ServerTimeOffset;
        }

        /// <summary>
        /// Defaults to zero, so server time equals local UTC until a value is assigned.
        /// </summary>
        public TimeSpan ServerTimeOffset { get; set; }
        #endregion


        #region Public Session Infomation

        /// <summary>
        /// Gets the server info.
        /// </summary>
        /// <value>The device info.</value>
        public virtual AcwTitanNetServerInformation ServerInfo { get { return deviceInfo; } protected set { deviceInfo = value; } }


        /// <summary>
        /// Gets the server id.
        /// </summary>
        /// <value>The server id.</value>
        public virtual string Id
        {
            get
            {
                // Null while no server info has been read.
                if (ServerInfo != null) return ServerInfo.Id;
                return null;
            }
        }


        /// <summary>
        /// Gets the current state.
        /// </summary>
        /// <value>The current state.</value>
        public TitanEngineController.StartupStates State
        {
            get
            {
                // Waiting is returned until both the hub is connected and server info is present.
                // A version mismatch takes precedence; otherwise the server's SecurityMode is cast
                // directly, so its numeric values must match the StartupStates values.
                if (IsHubConnected && ServerInfo != null)
                {
                    if (!IsCompatibleSoftwareVersion)
                    {
                        return TitanEngineController.StartupStates.SoftwareVersionMissmatch;
                    }

                    return (TitanEngineController.StartupStates)ServerInfo.SecurityMode;
                }
                return TitanEngineController.StartupStates.Waiting;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is compatible software version.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is compatible software version; otherwise, <c>false</c>.
        /// </value>
        public bool IsCompatibleSoftwareVersion
        {
            get
            {
               // False before any server info exists.
               return ServerInfo != null && ServerInfo.IsMatchingSoftwareVersion;
            }
        }


        #endregion

        #region ISessionConnection members

        /// <summary>
        /// Indicates that the session is connected to a server
        /// </summary>
        bool ISessionConnection.TestConnection()
        {
            // Forwards the interface call to the inherited TestConnection.
            return TestConnection();
        }

        /// <summary>
        /// Occurs when connected to a source device.
        /// </summary>
        event EventHandler ITitanSession.Connected
        {
            // Forwards to the inherited Connected event, so subscribers through the interface
            // share the same invocation list.
            add { Connected += value; }
            remove { Connected -= value; }
        }

        /// <summary>
        /// Occurs when disconnected from a source device.
        /// </summary>
        event EventHandler ITitanSession.Disconnected
        {
            // Forwards to the inherited Disconnected event.
            add { Disconnected += value; }
            remove { Disconnected -= value; }
        }

        /// <summary>
        /// Exposes the inherited IsHubConnected through ISessionInfo.
        /// </summary>
        bool ISessionInfo.IsHubConnected { get { return this.IsHubConnected; } }

        event EventHandler ISessionInfo.StatusChanged
        {
            // Forwards to the inherited StatusChanged event.
            add { StatusChanged += value; }
            remove { StatusChanged -= value; }
        }
        #endregion
    }

    /// <summary>
    /// Provides a mechanism to specify a new trace token for the duration of the using block
    /// </summary>
    public class AutoThreadTraceToken : IDisposable
    {
        /// <summary>
        /// Only stores the token and does not set it on the thread; the SessionExtensions methods
        /// do that before constructing this object.
        /// </summary>
        public AutoThreadTraceToken(AcwTransactionToken token)
        {
            Token = token;
        }

        public AcwTransactionToken Token { get; private set; }
        
        public void Dispose()
        {
            // A null token marks a wrapper that does not own the thread token, so disposing it
            // leaves the outer owner's token in place.
            if (Token != null)
                TitanWcfSession.ClearThreadToken(Token);
        }

    }

    public static class SessionExtensions
    {
        public static AutoThreadTraceToken CreateThreadToken(this ITitanSession session, string description = null)
        {
            // The order matters: the token is created before it is set, because CreateScriptToken
            // would return an existing thread token, and SetThreadToken throws if one is already
            // set on this thread.
            var token = session.CreateScriptToken(description);
            TitanWcfSession.SetThreadToken(token);
            return new AutoThreadTraceToken(token);
        }

        public static AutoThreadTraceToken TryCreateThreadToken(this ITitanSession session, string description = null)
        {
            // For nested use, a null-token wrapper is returned when a token already exists, so the
            // inner using block does not clear the outer one.
            if (!TitanWcfSession.HasThreadToken)
                return session.CreateThreadToken(description);

            return new AutoThreadTraceToken(null);
        }
    }
}
