/*
 * Implements an in-process session that meets the session connection, info and client-factory
 * contracts by routing every request to one emulator hub instead of a network server. Connection
 * state lives in two separate flags. TestConnection sets only the hub flag. FullConnect starts the
 * emulator, loads a simple show and raises Connected, and its IsConnected guard makes later calls
 * do nothing. The event-source properties return null until FullConnect has run, while TitanHub
 * and both GetClient factories hand out hub members in any state. Tokens carry the current
 * ClientId and CurrentUserId, and server times are shifted by ServerTimeOffset.
 */
using System;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Remote
{
    class TitanEmulatorSession : ISessionConnection
    {
        /// <summary>
        /// Every contract, event source and client this session returns is a member of this one
        /// hub, so all callers share its state.
        /// </summary>
        private TitanEmulator.EmulatorHub emulator = new TitanEmulator.EmulatorHub();

        public TitanEmulatorSession() {
            // CommunicationDelayTime is static, so building any session sets the delay to zero for
            // every hub in the process, not just this instance.
            TitanEmulator.EmulatorHub.CommunicationDelayTime = TimeSpan.FromMilliseconds(0);
        }

        #region ISessionConnection

        public event EventHandler Connected;
        public event EventHandler Disconnected;

        /// <summary>
        /// Returns null whenever IsConnected is false, that is before FullConnect or after
        /// Disconnect, so callers must check for null.
        /// </summary>
        public IActiveFixtureVideoSinkEvents  ActiveFixtureVideoEvents
        {
            get
            {
                if(!IsConnected)
                {
                    return null;
                }
                return emulator.ActiveFixtureEvents;
            }
        }

        public ITimecodeUpdateEvents TimeCodeEvents
        {
            get {
                if(!IsConnected)
                {
                    return null;
                }
                return emulator.TimecodeEvents;
            }
        }

        /// <summary>
        /// Unlike the event properties, this returns the hub even while disconnected.
        /// </summary>
        public ITitanHub TitanHub
        {
            get {
                return emulator;
            }
        }

        #region Controller Methods

        /// <summary>
        /// Disconnect clears both flags and raises Disconnected, then TestConnection sets only
        /// IsHubConnected. IsConnected therefore stays false, Connected is not raised, and the
        /// event properties keep returning null until FullConnect runs again.
        /// </summary>
        public void ReconnectControllers()
        {
            Disconnect();
            TestConnection();
        }

        /// <summary>
        /// Always succeeds and starts nothing, so State reports OfflineMode from here on.
        /// </summary>
        public bool TestConnection()
        {
            IsHubConnected = true;
            return IsHubConnected;
        }

        private bool isConnected = false;

        public bool IsConnected
        {
            get { return isConnected; }
            private set { isConnected = value; }
        }

        /// <summary>
        /// Only the flags change and no call is made on the hub. Disconnected is raised on every
        /// call, even when the session was already disconnected.
        /// </summary>
        public void Disconnect()
        {
            IsConnected = false;
            IsHubConnected = false;
            if (Disconnected != null)
            {
                Disconnected(this, EventArgs.Empty);
            }       
        }

        /// <summary>
        /// Start and LoadSimpleShow run before IsConnected is set, so Connected handlers find the
        /// show loaded. IsHubConnected is not set here, so State stays Waiting unless
        /// TestConnection has also been called.
        /// </summary>
        public void FullConnect()
        {
            if (!IsConnected)
            {
                this.emulator.Start();
                this.emulator.LoadSimpleShow();
                IsConnected = true;
                if (Connected != null) {
                    Connected(this, EventArgs.Empty);
                }
                
            }
        }

        #endregion

        #endregion

        #region ISessionInfo


        /// <summary>
        /// Always true, because the emulator runs in the same process.
        /// </summary>
        public bool IsContactable
        {
            get { return true; }
        }

        public bool IsHubConnected
        {
            get;
            protected set;
        }

        public AcwShowSectionRoles Role
        {
            get;
            set;
        }

        public string Id
        {
            get
            {
                return "local.process://localhost/TitanEmulator";
            }
        }

        public AcwTitanNetServerInformation ServerInfo
        {
            get
            {
                return emulator.DeviceInfo;
            }
        }

        public TitanEngineController.StartupStates State
        {
            get
            {
                // This follows IsHubConnected, not IsConnected. So TestConnection alone already
                // reports the running (offline) engine, even before FullConnect has loaded the show.
                if (IsHubConnected)
                {
                    return TitanEngineController.StartupStates.OfflineMode;
                }
                else
                {
                    return TitanEngineController.StartupStates.Waiting;
                }
            }
        }

        #endregion

        #region IDisposible


        /// <summary>
        /// Returns without releasing anything and leaves the hub untouched.
        /// </summary>
        public void Dispose()
        {
            return;
        }

        #endregion

        #region ITitanSession

        /// <summary>
        /// These session services have no emulator counterpart, so this and the two properties
        /// below always return null.
        /// </summary>
        public IDfeStateNotificationEvents DfeEvents
        {
            get { return null; }
        }

        public IEventLog EventLog
        {
            get { return null; }
        }

        public IEventLogNotificationsEvents EventLogEvents
        {
            get { return null; }
        }
        #endregion

        #region ITitanHubClientNotifyEvents

        /// <summary>
        /// None of these four events is raised anywhere in this class.
        /// </summary>
        public event EventHandler StatusChanged;

        public event EventHandler Ping;

        public event EventHandler<NewMasterEventArgs> NewMaster;

        public event EventHandler<TerminateConnectionEventArgs> TerminateConnection;

        #endregion

        #region ISessionClientFactory

        public String SectionName
        {
            get;
            set;
        }

        public System.Version SectionVersion
        {
            get;
            set;
        }

        public AcwClientId ClientId
        {
            get;
            set;
        }

        /// <summary>
        /// Matches TContract by exact type equality, so any contract not listed falls through to
        /// null. Each branch wraps the matching hub member with a null callback side. For example,
        /// GetClient&lt;IGroups&gt;() wraps emulator.Groups, while
        /// GetClient&lt;IPlaybackEvents&gt;() returns null because only the two-argument overload
        /// handles that contract.
        /// </summary>
        public TitanClientAdaptor<TContract, INullInterface> GetClient<TContract>() where TContract : class
        {
            if (typeof(TContract) == typeof(ICueLibrary))
            {
                return new TitanEmulatorAdaptor<TContract, INullInterface>(emulator.CueLibrary as TContract, null);
            }
            else if (typeof(TContract) == typeof(ILivePlayback))
            {
                return new TitanEmulatorAdaptor<TContract, INullInterface>(emulator.LivePlayback as TContract, null);
            }
            else if (typeof(TContract) == typeof(IGroups))
            {
                return new TitanEmulatorAdaptor<TContract, INullInterface>(emulator.Groups as TContract, null);
            }
            else if (typeof(TContract) == typeof(IProgrammer))
            {
                return new TitanEmulatorAdaptor<TContract, INullInterface>(emulator.Programmer as TContract, null);
            }
            else if (typeof(TContract) == typeof(IPaletteLibrary))
            {
                return new TitanEmulatorAdaptor<TContract, INullInterface>(emulator.PaletteLibrary as TContract, null);
            }
            else if (typeof(TContract) == typeof(IFixtures))
            {
                return new TitanEmulatorAdaptor<TContract, INullInterface>(emulator.Fixtures as TContract, null);
            }
            else if (typeof(TContract) == typeof(IShow))
            {
                return new TitanEmulatorAdaptor<TContract, INullInterface>(emulator.Show as TContract, null);
            }
            else if (typeof(TContract) == typeof(Acw.Titan.Handles.IHandles))
            {
                return new TitanEmulatorAdaptor<TContract, INullInterface>(emulator.Handles as TContract, null);
            }
            return null;
        }

        /// <summary>
        /// The subscribe and unsubscribe actions are ignored. If TCallbackEvents does not match the
        /// hub's events object, the as-cast yields null and the adaptor gets null callbacks instead
        /// of failing. IFixtures is paired here with FixtureStatusEvents.
        /// </summary>
        public TitanClientAdaptor<TContract, TCallbackEvents> GetClient<TContract, TCallbackEvents>(Action<TContract> subscribeEventsAction, Action<TContract> unsubscribeEventsAction) where TContract : class where TCallbackEvents : class
        {
            if (typeof(TContract) == typeof(Acw.Titan.Playbacks.Events.IPlaybackEvents))
            {
                return new TitanEmulatorAdaptor<TContract, TCallbackEvents>(emulator.PlaybackEventsClient as TContract, emulator.PlaybackEvents as TCallbackEvents);
            }
            else if (typeof(TContract) == typeof(IShow)) {
                return new TitanEmulatorAdaptor<TContract, TCallbackEvents>(emulator.Show as TContract, emulator.ShowEvents as TCallbackEvents);
            }
            else if (typeof(TContract) == typeof(IFixtures))
            {
                return new TitanEmulatorAdaptor<TContract, TCallbackEvents>(emulator.Fixtures as TContract, emulator.FixtureStatusEvents as TCallbackEvents) ;
            }
            else if (typeof(TContract) == typeof(Acw.Titan.Fixtures.Events.IFixtureEvents)) {
                return new TitanEmulatorAdaptor<TContract, TCallbackEvents>(emulator.FixtureEventClient as TContract, emulator.FixtureEvents as TCallbackEvents);
            }
            else if (typeof(TContract) == typeof(Acw.Titan.Handles.IHandles))
            {
                return new TitanEmulatorAdaptor<TContract, TCallbackEvents>(emulator.Handles as TContract, emulator.HandleEvents as TCallbackEvents);
            }
            else if (typeof(TContract) == typeof(Acw.Titan.DistributedProperties.IDistributedProperties))
            {
                return new TitanEmulatorAdaptor<TContract, TCallbackEvents>(emulator.DistributedProperties as TContract, emulator.DistributedPropertiesEvents as TCallbackEvents);
            }
            return null;
        }

        public Int32 CurrentUserId
        {
            get;
            set;
        }

        /// <summary>
        /// Each call gets a fresh Guid, so two script tokens never share a TransactionId. ClientId
        /// and CurrentUserId are read when the token is created, so later changes do not affect it.
        /// </summary>
        public AcwTransactionToken CreateScriptToken(string description = null, bool system = false)
        {
            return new AcwTransactionToken()
            {
                ClientId = ClientId,
                UserId = CurrentUserId,
                Description = description,
                TransactionId = Guid.NewGuid(),
                System = system
            };
        }

        /// <summary>
        /// Returns the shared Null token and ignores the description.
        /// </summary>
        public AcwTransactionToken CreateProgrammerToken(string description = null)
        {
            return AcwTransactionToken.Null;
        }

        /// <summary>
        /// Unlike CreateScriptToken, this leaves TransactionId and System at their default values.
        /// </summary>
        public AcwTransactionToken CreateToken(string description = null)
        {
            return new AcwTransactionToken()
            {
                ClientId = ClientId,
                UserId = CurrentUserId,
                Description = description
            };
        }

        /// <summary>
        /// titanId and propertyId are ignored, so every call returns a new non-system script token
        /// with its own TransactionId.
        /// </summary>
        public AcwTransactionToken CreatePropertyEditToken(int titanId, string propertyId, string description = null)
        {
            return CreateScriptToken(description);
        }

        /// <summary>
        /// No property-edit token is stored, so there is nothing to clear.
        /// </summary>
        public void ClearPropertyEditScriptToken()
        {
            
        }
        #endregion

        #region ISessionConnection

        public DateTime GetServerTime()
        {
            // The offset defaults to zero. Example: with UtcNow at 10:00:00 and an offset of +2
            // seconds, this returns 10:00:02.
            return DateTime.UtcNow + ServerTimeOffset;
        }

        /// <summary>
        /// Convert a timestamp I got from the panel to the server time.
        /// </summary>
        /// <param name="panelTimeStamp">time stamp given me by a panel.</param>
        /// <returns>the correct timestamp.</returns>
        public DateTime ConvertLocalTimeToServerTime(DateTime panelTimeStamp)
        {
            // Adds the same offset as GetServerTime but does not convert DateTimeKind, so a
            // local-kind input stays local. Example: 09:59:58 with an offset of +2 seconds becomes
            // 10:00:00.
            return panelTimeStamp + ServerTimeOffset;
        }

        public TimeSpan ServerTimeOffset
        {
            get;
            set;
        }

        #endregion
    }
}
