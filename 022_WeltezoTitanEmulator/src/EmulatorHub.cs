/*
 * Stands in for a console hub by building one manager per area and exposing them through the hub
 * interface's properties. One manager often answers under several interfaces, and
 * NotificationManager, held in a static property, answers the event interfaces of several areas.
 * Start calls Initialise, which creates the managers, links them and records them in a list whose
 * order is the order of every later pass. LoadShow resets each manager and then gives each one the
 * node under ShowData named by its XmlNodeName, so Start has to run before any show is loaded.
 * LoadEmbededShow reads the show from a resource built into this assembly and names the show after
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Acw.Titan.Playbacks;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.TitanEmulator.Fixtures;
using Weltezo.TitanEmulator.Programmer;
using Weltezo.Acw.Titan.Show;
using IFixtures = Weltezo.Acw.Titan.IFixtures;
using IGroups = Weltezo.Acw.Titan.IGroups;
using IProgrammer = Weltezo.Acw.Titan.IProgrammer;
using Weltezo.Acw.Titan.Shapes;
using Weltezo.Acw.Titan.Handles;

namespace Weltezo.TitanEmulator
{
    public class EmulatorHub : ITitanHub
    {
        public EmulatorHub()
        {
        }

        /// <summary>
        /// Filled only by Initialise, which clears it first; the order of its Add calls is the
        /// order in which Reset and ReadXml visit the managers. Until Start runs it is empty, so
        /// Reset and ReadXml then do nothing.
        /// </summary>
        List<IManager> managers = new List<IManager>();

        #region IServer Members
		
        #region Fixture Management
        /// <summary>
        /// The same FixtureManager object is returned by Fixtures, FixtureStatusEvents and
        /// FixtureEventClient, so all three work on one set of fixtures; each is null until Start
        /// has run.
        /// </summary>
        private FixtureManager FixtureManager { get; set; }
        public Acw.Titan.IFixtures Fixtures
        {
            get { return FixtureManager; }
        }

        public Acw.Titan.Clients.IFixturesStatusEvents FixtureStatusEvents
        {
            get { return FixtureManager; }
        }

        public Acw.Titan.Fixtures.Events.IFixtureEvents FixtureEventClient
        {
            get { return FixtureManager; }
        }

        /// <summary>
        /// Fixture event notifications come from the shared NotificationManager rather than from
        /// FixtureManager; FixtureControl posts its changes to that same static instance.
        /// </summary>
        public Acw.Titan.Clients.INotifyFixtureEventsEvents FixtureEvents
        {
            get { return NotificationManager; }
        }

        public Acw.Titan.Clients.IActiveFixtureVideoSinkEvents ActiveFixtureEvents
        {
            get { return NotificationManager; }
        }
        #endregion

        #region Playback Management

        /// <summary>
        /// Answers as PlaybackEventsClient, LivePlayback and CueLibrary; Initialise also hands it
        /// to ProgrammerManager and sets its Palettes to PaletteManager.
        /// </summary>
        private Playbacks.PlaybackManager PlaybackManager { get; set; }

        public Acw.Titan.Playbacks.Events.IPlaybackEvents PlaybackEventsClient
        {
            get { return PlaybackManager; }
        }

        public Acw.Titan.Clients.INotifyPlaybackEventsEvents PlaybackEvents
        {
            get { return NotificationManager; }
        }

        public Acw.Titan.ILivePlayback LivePlayback
        {
            get { return PlaybackManager; }
        }

        public Acw.Titan.ICueLibrary CueLibrary
        {
            get { return PlaybackManager; }
        }

        #endregion

        #region Palette Management

        private Playbacks.PaletteManager PaletteManager { get; set; }

        public Acw.Titan.IPaletteLibrary PaletteLibrary
        {
            get { return PaletteManager; }
        }

        public Acw.Titan.Clients.ITimecodeUpdateEvents TimecodeEvents
        {
            get { return NotificationManager; }
        }

        #endregion

        #region Show Management
        private ShowManager ShowManager { get; set; }

        public Acw.Titan.IShow Show
        {
            get { return ShowManager; }
        }

        public Acw.Titan.Clients.IShowSectionEvents ShowEvents
        {
            get { return ShowManager; }
        }
        #endregion

        #region Programmer Management

        private ProgrammerManager ProgrammerManager { get; set; }

        public Acw.Titan.IProgrammer Programmer
        {
            get { return ProgrammerManager; }
        }
        #endregion

        #region Group Management

        Groups.GroupManager GroupManager { get; set; }

        public Acw.Titan.IGroups Groups
        {
            get { return GroupManager; }
        }

        #endregion

        #region Distributed Properties

        DistributedPropertiesManager DistributedPropertiesManager { get; set; }

        /// <summary>
        /// DistributedProperties and DistributedPropertiesEvents are two views of one
        /// DistributedPropertiesManager.
        /// </summary>
        public Acw.Titan.DistributedProperties.IDistributedProperties DistributedProperties
        {
            get { return DistributedPropertiesManager; }
        }

        public Acw.Titan.Clients.IDistributedPropertiesNotificationsEvents DistributedPropertiesEvents
        {
            get { return DistributedPropertiesManager; }
        }

        #endregion
	    #region Client Management

        public void RegisterClient(AcwClientId clientId, AcwTitanNetDeviceInformation deviceInfo)
        {
            
        }

        public Acw.Titan.AcwConnectionState Connect(Acw.Titan.AcwClientId clientId, Acw.Titan.AcwDeviceMode role)
        {
            throw new NotImplementedException();
        }

        public void Disconnect(Acw.Titan.AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public List<Acw.Titan.AcwTitanNetDeviceInformation> GetClients()
        {
            throw new NotImplementedException();
        }

        #endregion

        private IdManager IdManager { get; set; }

        /// <summary>
        /// Static, so it is shared by every EmulatorHub and read directly by FixtureControl at each
        /// post; each Initialise replaces it, so starting a second hub also redirects posts from
        /// the first hub's controls.
        /// </summary>
        internal static NotificationManager NotificationManager { get; set; }

        #region Handle Management
        private HandlesManager HandleManager { get; set; }

        /// <summary>
        /// Handles and HandleEvents both return the one HandlesManager.
        /// </summary>
        public IHandles Handles
        {
            get { return HandleManager; }
        }

        public IHandlesNotificationsEvents HandleEvents
        {
            get { return HandleManager; }
        }

        #endregion

        /// <summary>
        /// IdManager is built first because most later managers take it through an initialiser;
        /// ProgrammerManager comes after PlaybackManager and FixtureManager because it is given
        /// both. Running this again drops the previous managers and their data.
        /// </summary>
        protected void Initialise()
        {
            managers.Clear();
            IdManager = new IdManager();
            // Being first in the list, IdManager is reset and loaded before any manager that uses
            // it.
            managers.Add(IdManager);
            
            NotificationManager = new NotificationManager();
            managers.Add(NotificationManager);

            FixtureManager = new FixtureManager() { IdManager = IdManager };
            managers.Add(FixtureManager);

            PlaybackManager = new Playbacks.PlaybackManager() { IdManager = IdManager };
            managers.Add(PlaybackManager);

            ShowManager = new ShowManager();
            managers.Add(ShowManager);

            ProgrammerManager = new ProgrammerManager() { IdManager = IdManager, PlaybackManager = PlaybackManager, FixtureManager = FixtureManager };
            managers.Add(ProgrammerManager);

            GroupManager = new Groups.GroupManager() { IdManager = IdManager };
            managers.Add(GroupManager);

            PaletteManager = new Playbacks.PaletteManager();
            managers.Add(PaletteManager);
            // PaletteManager is created after PlaybackManager, so the link is set here rather than
            // in PlaybackManager's initialiser.
            PlaybackManager.Palettes = PaletteManager;

            HandleManager = new HandlesManager();
            managers.Add(HandleManager);

            DistributedPropertiesManager = new DistributedPropertiesManager();
            managers.Add(DistributedPropertiesManager);
        }


        /// <summary>
        /// Only builds the managers; no show is loaded until LoadSimpleShow, LoadEmbededShow or
        /// LoadShow is called. Calling Start again replaces the managers with a new set.
        /// </summary>
        public void Start()
        {
            Initialise();
        }

        void Reset()
        {
            // Called at the start of every LoadShow, before the new XML is parsed.
            foreach (var m in managers)
            {
                m.Reset();
            }
        }

        public void LoadSimpleShow()
        {
            // Same as LoadEmbededShow with the leaf name simpleshow.xml, which must be embedded
            // under the TestShow prefix.
            LoadEmbededShow("simpleshow.xml");
        }

        public void LoadEmbededShow(string leafname)
        {
            // The resource name is the prefix, a dot and the leaf name, so simpleshow.xml is
            // looked up as the prefix followed by .simpleshow.xml.
            var prefix = "Weltezo.TitanEmulator.TestShow";
            Assembly assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no resource has that name, and
            // XPathDocument then throws ArgumentNullException after Reset has already run on the
            // managers.
            LoadShow(assembly.GetManifestResourceStream(prefix + "." + leafname));
            // Set after LoadShow returns, so the leaf name without extension, e.g. simpleshow for
            // simpleshow.xml, is the show name afterwards whatever the load set.
            ShowManager.Name = Path.GetFileNameWithoutExtension(leafname);
        }

        public void LoadShow(Stream stream)
        {
            // Reset runs before the stream is parsed, so if parsing fails the managers are left
            // after Reset with nothing new loaded.
            Reset();

            XPathDocument xpDoc = new XPathDocument(stream);

            XPathNavigator navigator = xpDoc.CreateNavigator();

            ReadXml(navigator);
        }

        void ReadXml(XPathNavigator xPathNavigator)
        {
            foreach (var m in managers)
            {
                // The // form finds the first ShowData element anywhere in the document and its
                // first child named by the manager's XmlNodeName; when there is none,
                // SelectSingleNode returns null and that null is what the manager's Load receives.
                m.Load(xPathNavigator.SelectSingleNode("//ShowData/" + m.XmlNodeName));
            }
        }

        #endregion

        #region ITitanHubSupportItems

        public string ConsoleName
        {
            get { return "Endeavour"; }
        }

        public bool EffectEngineCountersEnabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public PixelMapperPerformanceInformation EffectEngineStatus
        {
            get { throw new NotImplementedException(); }
        }

        public bool FadeEngineCountersEnabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public FadeEngineInformation FadeEngineStatus
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShapeEngineCountersEnabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public FadeEngineInformation ShapeEngineStatus
        {
            get { throw new NotImplementedException(); }
        }

        public void StartEffectEnginePerformanceLog(string fileName)
        {
            throw new NotImplementedException();
        }

        public void StartFadeEnginePerformanceLog(string fileName)
        {
            throw new NotImplementedException();
        }

        public void StartShapeEnginePerformanceLog(string fileName)
        {
            throw new NotImplementedException();
        }

        public void StopEffectEnginePerformanceLog()
        {
            throw new NotImplementedException();
        }

        public void StopFadeEnginePerformanceLog()
        {
            throw new NotImplementedException();
        }

        public void StopShapeEnginePerformanceLog()
        {
            throw new NotImplementedException();
        }

        public AcwTitanNetServerInformation DeviceInfo
        {
            // Builds a new AcwTitanNetServerInformation on every read, so changes made to a
            // returned object are not kept; SoftwareVersion is the version of the assembly holding
            // this class.
            get
            {
                return new AcwTitanNetServerInformation()
                           {
                               ComputerName = "TitanEmulator",
                               Legend = "Titan Emulator",
                               EndPointAddress = "Local",
                               IdColour = new AcwColour(255, 255, 0, 0),
                               SoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString()
                           };
            }
        }
        /// <summary>
        /// Returns an already completed task without doing anything, so awaiting it finishes at
        /// once.
        /// </summary>
        public System.Threading.Tasks.Task ConnectAsBackup(string masterServerUrl, AcwClientId clientId, string showSectionId, bool remoteMode)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public void RestoreFromBackup(string masterServerUrl)
        {
            
        } 


        public void TakeOverFromMaster()
        {
            throw new NotImplementedException();
        }

        public void LeaveBackup(bool clearShow)
        {
            throw new NotImplementedException();
        }

        public void SyncNow(AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void BackupTakeover()
        {
            throw new NotImplementedException();
        }

        public void SetDeviceLegend(string legend)
        {
            throw new NotImplementedException();
        }

        public void SetDeviceIdColour(AcwColour colour)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// How long CommunicationDelay waits, standing for a round trip to a console.
        /// </summary>
        public static TimeSpan CommunicationDelayTime { get; set; }

        /// <summary>
        /// Blocks the calling thread for CommunicationDelayTime, which is shared by every hub; at
        /// its default of zero, Thread.Sleep only gives up the rest of the time slice, and a
        /// negative value other than minus one millisecond makes it throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static void CommunicationDelay()
        {
            System.Threading.Thread.Sleep(CommunicationDelayTime);
        }

        public bool BlockNewBackupConnections
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        #endregion

        public void SetSafeMode(bool mode)
        {
            throw new NotImplementedException();
        }

        public void SetSlaveMode(bool slaveMode, string masterDeviceId)
        {
            throw new NotImplementedException();
        }

        public void TerminateAllClients()
        {
            throw new NotImplementedException();
        }

        public void SetServerModeToDefault()
        {
            throw new NotImplementedException();
        }

        public FadeEngineInformation GetFadeEngineStatus(string deviceId)
        {
            throw new NotImplementedException();
        }

        public bool GetSpoilerEngineStatus()
        {
            // Always reports false.
            return false;
        }

        public string GetLibraryPath(AcwLibrary library)
        {
            throw new NotImplementedException();
        }
    }
}
