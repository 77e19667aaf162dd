/*
 * Provides the transport-neutral Titan session: a hub connection plus a registry of per-service
 * WCF clients. Subclasses set the bindings and endpoint, then call InitialiseClients. GetClient
 * creates, configures and connects one client per call. ProbeHub pulls device details from the hub
 * and checks software-version compatibility, which gates State. The file also manages transaction
 * tokens: a thread-static trace token that overrides every newly created token on its thread, and
 * a per-session cache that lets consecutive edits of the same property share one token.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using Weltezo.Acw.Titan.Clients.TempFix;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.Utilities;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Acw.Titan.IntensityMasters.Events;
using Weltezo.Acw.Titan.Shapes.Events;
using Weltezo.Acw.Titan.FixtureGroups;
using Weltezo.Acw.Titan.RDM;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Titan.ShowManagement;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.Acw.Titan.Users;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.Session
{
  public abstract class TitanWcfSession : AcwSessionManagerBase, ITitanSession
  {
    protected string endpointUrl;
    /// <summary>
    /// Parsed once by the static constructor and compared with the hub's reported version in
    /// ProbeHub; stays null when no version can be read.
    /// </summary>
    private static Version softwareVersion;

    protected TitanWcfSession()
    {
    }

    protected AcwTitanNetServerInformation deviceInfo;

    protected Binding CurrentBinding { get; set; }
    protected Binding CurrentStreamedBinding { get; set; }

    public override string EndpointUrl
    {
      get { return this.endpointUrl; }
    }

    /// <summary>
    /// Quotas are raised to Int32.MaxValue so large show data is not rejected by reader limits;
    /// both subclass bindings share this one instance.
    /// </summary>
    static TitanWcfSession()
    {
      // Set the quota to be 'as big as possible'
      Quota = new System.Xml.XmlDictionaryReaderQuotas()
      {
        MaxDepth = Int32.MaxValue,
        MaxStringContentLength = Int32.MaxValue,
        MaxArrayLength = Int32.MaxValue,
        MaxBytesPerRead = Int32.MaxValue,
        MaxNameTableCharCount = Int32.MaxValue
      };
      // Get the software version.
      System.Reflection.Assembly assembly;
      // Falls back to the assembly holding this code when there is no entry assembly.
      if (((assembly = System.Reflection.Assembly.GetEntryAssembly()) == null) && ((assembly = System.Reflection.Assembly.GetExecutingAssembly()) == null))
        return;
      var versionMatch = System.Text.RegularExpressions.Regex.Match(assembly.FullName, @"Version=(\d+(\.\d+){0,3})");
      if (versionMatch.Success)
        System.Version.TryParse(versionMatch.Groups[1].Value, out softwareVersion);
    }

    protected static System.Xml.XmlDictionaryReaderQuotas Quota { get; set; }

    /// <summary>
    /// Maps each contract to its client type, binding and service path; three-argument descriptions
    /// also name a callback events interface. Streaming alone uses the streamed binding, so both
    /// bindings must be set before this runs.
    /// </summary>
    public void InitialiseClients()
    {
      this.RegisterClient(new AcwClientDescription<ICueLibrary, CueLibraryClient>(this.CurrentBinding, "CueLibrary"));
      this.RegisterClient(new AcwClientDescription<ILivePlayback, LivePlaybackClient>(this.CurrentBinding, "LivePlayback"));
      this.RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.Playbacks.Events.IPlaybackEvents, PlaybackEventsClient, INotifyPlaybackEventsEvents>(this.CurrentBinding, "Playbacks/Events"));
      this.RegisterClient(new AcwClientDescription<IPaletteLibrary, PaletteLibraryClient>(this.CurrentBinding, "PaletteLibrary"));
      this.RegisterClient(new AcwClientDescription<IFixtures, FixturesClient, IFixturesStatusEvents>(this.CurrentBinding, "Fixtures"));
      this.RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.Fixtures.Events.IFixtureEvents, FixtureEventsClient, INotifyFixtureEventsEvents>(this.CurrentBinding, "Fixtures/Events"));
      this.RegisterClient(new AcwClientDescription<IProgrammer, ProgrammerClient>(this.CurrentBinding, "Programmer"));
      this.RegisterClient(new AcwClientDescription<IIntensityMasters, IntensityMastersClient>(this.CurrentBinding, "IntensityMasters"));
      this.RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.IntensityMasters.Events.IMasterEvents, MasterEventsClient, INotifyMasterEventsEvents>(this.CurrentBinding, "Master/Events"));
      this.RegisterClient(new AcwClientDescription<IShow, ShowSection, IShowSectionEvents>(this.CurrentBinding, "Show"));
      this.RegisterClient(new AcwClientDescription<IGroups, GroupsClient>(this.CurrentBinding, "Groups"));
      this.RegisterClient(new AcwClientDescription<IShapeLibrary, ShapeLibraryClient>(this.CurrentBinding, "ShapeLibrary"));
      this.RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.Shapes.Events.IShapeEvents, ShapeEventsClient, INotifyShapeEventsEvents>(this.CurrentBinding, "ShapeLibrary/Events"));
      this.RegisterClient(new AcwClientDescription<Weltezo.Acw.Titan.Shapes.IKeyFrameShapesEvents, KeyFrameShapesEventsClient, INotifyKeyFrameShapesEventsEvents>(this.CurrentBinding, "KeyFrameShapes/Events"));
      this.RegisterClient(new AcwClientDescription<ICurveLibrary, CurveLibraryClient>(this.CurrentBinding, "CurveLibrary"));
      this.RegisterClient(new AcwClientDescription<ITimecode, TimecodeClient, ITimecodeUpdateEvents>(this.CurrentBinding, "Timecode"));
      this.RegisterClient(new AcwClientDescription<IActiveFixture, ActiveFixtureClient, IActiveFixtureUpdateEvents>(this.CurrentBinding, "ActiveFixture"));
      this.RegisterClient(new AcwClientDescription<IDmx, DmxClient, IDfeStateNotificationEvents>(this.CurrentBinding, "Dmx"));
      this.RegisterClient(new AcwClientDescription<IDmxEvents, DmxEventsClient, INotifyDmxEventsEvents>(this.CurrentBinding, "Dmx/Events"));
      this.RegisterClient(new AcwClientDescription<IIcons, IconsClient>(this.CurrentBinding, "Icons"));
      this.RegisterClient(new AcwClientDescription<IUndo, UndoClient, IUndoNotificationsEvents>(this.CurrentBinding, "Undo"));
      this.RegisterClient(new AcwClientDescription<ISecurity, SecurityClient>(this.CurrentBinding, "Security"));
      this.RegisterClient(new AcwClientDescription<IPixelMapper, PixelMapperClient>(this.CurrentBinding, "PixelMapper"));
      this.RegisterClient(new AcwClientDescription<IPixelMapperEvents, PixelMapperEventsClient, INotifyPixelMapperEventsEvents>(this.CurrentBinding, "PixelMapper/Events"));
      this.RegisterClient(new AcwClientDescription<IRdm, RdmClient>(this.CurrentBinding, "Rdm"));
      this.RegisterClient(new AcwClientDescription<IRdmEvents, RdmEventsClient, INotifyRdmEventsEvents>(this.CurrentBinding, "Rdm/Events"));
      this.RegisterClient(new AcwClientDescription<IHandles, HandlesClient, IHandlesNotificationsEvents>(this.CurrentBinding, "Handles"));
      this.RegisterClient(new AcwClientDescription<IEventLog, EventLogClient, IEventLogNotificationsEvents>(this.CurrentBinding, "EventLog"));
      this.RegisterClient(new AcwClientDescription<ISetList, SetListClient, ISetListStatusEvents>(this.CurrentBinding, "SetLists"));
      this.RegisterClient(new AcwClientDescription<IStreaming, StreamingClient>(this.CurrentStreamedBinding, "Streaming"));
      this.RegisterClient(new AcwClientDescription<IGenericEntityStore, GenericEntityStoreClient, IGenericEntityNotificationsEvents>(this.CurrentBinding, "Entities"));
      this.RegisterClient(new AcwClientDescription<IDistributedProperties, DistributedPropertiesClient, IDistributedPropertiesNotificationsEvents>(this.CurrentBinding, "DistributedProperties"));
      this.RegisterClient(new AcwClientDescription<IUsers, UsersClient>(this.CurrentBinding, "Users"));
      this.RegisterClient(new AcwClientDescription<IPhysicalInformation, PhysicalInformationClient, IPhysicalInformationStatusEvents>(this.CurrentBinding, "PhysicalInformation"));
      this.RegisterClient(new AcwClientDescription<IDJIntuition, DJIntuitionClient>(this.CurrentBinding, "DJIntuition"));
    }

    /// <summary>
    /// Each call builds a new client instance via Activator, so the registered client type needs a
    /// public parameterless constructor. The contract must have been registered in
    /// InitialiseClients, since lookup is by typeof(TContract). Steps run in a fixed order:
    /// configure, attach the subscribe and unsubscribe actions, wrap in the adaptor, then connect.
    /// </summary>
    public TitanClientAdaptor<TContract, TCallbackEvents> GetClient<TContract, TCallbackEvents>(Action<TContract> subscribeEventsAction, Action<TContract> unsubscribeEventsAction) where TContract : class where TCallbackEvents : class
    {
      var config = this.registeredClientTypes[typeof(TContract)];
      var client = (AcwSessionClientBase<TContract>) Activator.CreateInstance(config.ClientType);
      this.ConfigureClient(client, config);
      this.AttachClientEvents(client, subscribeEventsAction, unsubscribeEventsAction);
      var result = new TitanAcwClientAdaptor<TContract, TCallbackEvents>();
      result.ClientObject = client;
      this.ConnectClient(client);
      return result;
    }

    /// <summary>
    /// Convenience overload for contracts without callbacks: no event actions, with INullInterface
    /// as the callback type.
    /// </summary>
    public TitanClientAdaptor<TContract, INullInterface> GetClient<TContract>() where TContract : class
    {
      return this.GetClient<TContract, INullInterface>(null, null);
    }

    #region Session properties
    public string SectionName { get; set; }

    public Version SectionVersion { get; set; }

    public AcwClientId ClientId { get; set; }

    public int CurrentUserId { get; set; }

    public AcwShowSectionRoles Role { get; set; }
    #endregion

    #region Hub Methods
    /// <summary>
    /// Null if the hub client has not been created or is not an ITitanHub.
    /// </summary>
    public ITitanHub TitanHub
    {
      get { return base.HubClient as ITitanHub; }
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// True if either the service clients are open or only the hub is reachable.
    /// </summary>
    public bool IsContactable
    {
      get { return this.IsConnected || this.IsHubConnected; }
    }

    public AcwTitanNetServerInformation ServerInfo
    {
      get { return this.deviceInfo; }
      protected set { this.deviceInfo = value; }
    }

    public virtual string Id
    {
      // Null until device information has been assigned.
      get { return this.deviceInfo?.Id; }
    }

    public TitanEngineController.StartupStates State
    {
      get
      {
        // All three conditions must hold: a hub connection, device details from ProbeHub and a
        // compatible software version. The server's SecurityMode then serves directly as the
        // startup state.
        if (this.IsHubConnected && this.ServerInfo != null && ServerInfo.IsMatchingSoftwareVersion)
          return this.ServerInfo.SecurityMode;
        // We can do nothing until we have hooked up to the hub
        return TitanEngineController.StartupStates.Waiting;
      }
    }

    #region Client Connections
    /// <summary>
    /// Only the Opened state counts; Opening, Faulted or Closed all report false.
    /// </summary>
    public bool IsConnected
    {
      get { return this.ClientsState == CommunicationState.Opened; }
    }
    #endregion
    #endregion

    #region Events
    public event EventHandler Ping;
    #endregion

    #region Hub Methods
    public event EventHandler<NewMasterEventArgs> NewMaster;

    public event EventHandler<TerminateConnectionEventArgs> TerminateConnection;

    /// <summary>
    /// The hub client is passed on as sender, not this session; nothing happens when no handler is
    /// attached.
    /// </summary>
    void titanHub_TerminateConnection(object sender, TerminateConnectionEventArgs e)
    {
      // Forward the disconnection method.
      if (TerminateConnection != null)
        TerminateConnection(sender, e);
    }
    #endregion

    #region Overrides
    protected override AcwSessionClientBase CreateHubClient()
    {
      var result = new TitanHubClient() { ChannelBinding = this.CurrentBinding, Endpoint = new EndpointAddress(this.EndpointUrl + "Hub") };
      result.TerminateConnection += titanHub_TerminateConnection;
      return result;
    }

    protected override void LogException(Exception e, TraceEventType traceEventType)
    {
      ExceptionManager.LogException(e, traceEventType);
    }
    #endregion

    #region Device Information
    /// <summary>
    /// Replaces ServerInfo with the hub's device info but keeps this session's endpoint, then
    /// records whether the versions are compatible. If clients are already open, it re-registers
    /// with the hub, and a failed registration raises TerminateConnection as LostConnection.
    /// Listeners are notified through OnChanged, and the method always reports success.
    /// </summary>
    protected override bool ProbeHub()
    {
      this.ServerInfo = TitanHub.DeviceInfo;
      this.ServerInfo.EndPointAddress = this.EndpointUrl;
      this.ServerInfo.IsMatchingSoftwareVersion = AcwVersionPolicy.IsCompatibleVersion(this.ServerInfo.SoftwareVersion, softwareVersion);

      // If the client is open and the TitanHub does not connect, then Terminate the Session
      if (this.ClientsState == CommunicationState.Opened &&
         this.TitanHub.Connect(this.ClientId, AcwDeviceMode.Control) != AcwConnectionState.Connected)
        TerminateConnection?.Invoke(this, new TerminateConnectionEventArgs() { Reason = AcwConnectionState.LostConnection });

      this.OnChanged();
      return true;
    }
    #endregion


    #region Connection
    /// <summary>
    /// Does nothing unless the hub is connected and accepts this ClientId in Control mode; the
    /// service clients open only after that handshake.
    /// </summary>
    public void FullConnect()
    {
      if (this.IsHubConnected && this.TitanHub.Connect(this.ClientId, AcwDeviceMode.Control) == AcwConnectionState.Connected)
        this.ConnectClients();
    }
    #endregion

    #region Disconnection
    /// <summary>
    /// The hub is told first, while its connection still exists, before the base class closes
    /// everything.
    /// </summary>
    public override void Disconnect()
    {
      //Unregister and Close the connections...
      if (this.IsHubConnected)
      {
        this.TitanHub.Disconnect(this.ClientId);
      }

      base.Disconnect();
    }

    #endregion

    #region Transaction Tokens
    /// <summary>
    /// Cache for CreatePropertyEditToken. lastToken is cleared by every CreateScriptToken or
    /// CreateToken call and by ClearPropertyEditScriptToken.
    /// </summary>
    private AcwTransactionToken lastToken = null;
    private Tuple<int, string> lastProperty = null;

    /// <summary>
    /// While a thread trace token is set, the same object is returned each time, so all work in
    /// that scope shares one TransactionId. Otherwise every call gets a fresh Guid.
    /// </summary>
    public AcwTransactionToken CreateScriptToken(string description = null)
    {
      // Whenever we construct a new context action item, clear the old one.
      // If a new one is required then call InitTransactionOnACN where it is required.
      lastToken = null;

      // If this thread is tracking a transaction then use that..
      if (traceToken != null)
        return traceToken;

      // Make sure that everything is consistent
      if (description == null)
        description = ActionScript.ContextActionDescription;

      return new AcwTransactionToken() { ClientId = ClientId, UserId = CurrentUserId, Description = description, TransactionId = Guid.NewGuid() };
    }

    /// <summary>
    /// Tuple equality is by value. Editing (5, "Level") twice in a row returns the same token,
    /// while (6, "Level") or any intervening token creation starts a new one. Inside a thread trace
    /// scope the cached token is the trace token itself.
    /// </summary>
    public AcwTransactionToken CreatePropertyEditToken(int titanId, string propertyId, string description = null)
    {
      var requestedProperty = new Tuple<int, string>(titanId, propertyId);
      if (lastToken != null && lastProperty.Equals(requestedProperty))
        return lastToken;

      lastProperty = requestedProperty;
      // CreateScriptToken nulls lastToken before this assignment restores it.
      lastToken = this.CreateScriptToken(description);
      return lastToken;
    }

    public void ClearPropertyEditScriptToken()
    {
      lastToken = null;
    }

    /// <summary>
    /// One slot per thread, shared by every session instance on that thread; each new thread starts
    /// with null.
    /// </summary>
    [ThreadStatic]
    static AcwTransactionToken traceToken;

    /// <summary>
    /// Same flow as CreateScriptToken, but TransactionId is left unset.
    /// </summary>
    public AcwTransactionToken CreateToken(string description = null)
    {
      // Whenever we construct a new context action item, clear the old one.
      // If a new one is required then call InitTransactionOnACN where it is required.
      lastToken = null;

      // If this thread is tracking a transaction then use that..
      if (traceToken != null)
        return traceToken;

      // Make sure that everything is consistent
      if (description == null)
        description = ActionScript.ContextActionDescription;

      return new AcwTransactionToken() { ClientId = ClientId, UserId = CurrentUserId, Description = description };
    }

    public static bool HasThreadToken
    {
      get
      {
        return traceToken != null;
      }
    }

    /// <summary>
    /// Nesting is refused; TryCreateThreadToken checks HasThreadToken to avoid this exception.
    /// </summary>
    public static void SetThreadToken(AcwTransactionToken tracer)
    {
      if (traceToken != null)
        throw new InvalidOperationException("Trace already set");

      traceToken = tracer;
    }

    /// <summary>
    /// On a mismatch the slot is still cleared before throwing, so the thread does not keep a token
    /// whose owner has gone.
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

    #region Time
    /// <summary>
    /// Gets the server time for use in time transaction management
    /// </summary>
    /// <returns></returns>
    /// <remarks>
    /// The server time will always be UTC Time, however not necessarily UTC time as the server sees it.
    /// </remarks>
    public DateTime GetServerTime()
    {
      // With an offset of +2 seconds, the result is the local UTC clock plus 2 seconds. The offset
      // is zero until something sets ServerTimeOffset.
      return DateTime.UtcNow + this.ServerTimeOffset;
    }

    /// <summary>
    /// Converts a panel generated (local) TimeStamp to server time, this is not aways an exact conversion as the server/pc negigotiated time might drift
    /// from the pc clock mid session. If you ALWAYS call GetServerTimeStamp at the begining of a transaction and use the returned value, then this
    /// method is largely superfluous
    /// </summary>
    /// <param name="panelTimeStamp"></param>
    /// <returns></returns>
    public DateTime ConvertLocalTimeToServerTime(DateTime panelTimeStamp)
    {
      return panelTimeStamp + this.ServerTimeOffset;
    }

    /// <summary>
    /// Gets the number of ticks ahead of local time that (we think) the server is. It can be used to convert local times (including OuputTimeStamps)
    /// on client messages to Server times. ServerTime = LocalTime + OffsetTime
    /// </summary>
    public TimeSpan ServerTimeOffset { get; set; }

    #endregion

    /// <summary>
    /// These explicit interface members simply route ITitanSession, ISessionConnection and
    /// ISessionInfo callers to the base session manager's implementations.
    /// </summary>
    bool ISessionConnection.TestConnection()
    {
      return base.TestConnection();
    }

    event EventHandler ITitanSession.Connected
    {
      add { base.Connected += value; }
      remove { base.Connected -= value; }
    }

    event EventHandler ITitanSession.Disconnected
    {
      add { base.Disconnected += value; }
      remove { base.Disconnected -= value; }
    }

    bool ISessionInfo.IsHubConnected
    {
      get { return base.IsHubConnected; }
    }

    event EventHandler ISessionInfo.StatusChanged
    {
      add { base.StatusChanged += value; }
      remove { base.StatusChanged -= value; }
    }
  }
}
