/*
 * Hosts the media engine for a controlling application. Construction fills in the factory settings
 * and builds the shared Kennel, along with its time, database and output-sink helpers. Start
 * checks security, opens the named-pipe and TCP services in StartDfe, starts the engine and its
 * pulses, and then stores the callback on the Kennel. Stop unwinds roughly in reverse, clearing
 * most fields as it goes. Between the two calls, CallbackUpdate and SetupFixtures forward work to
 * the engine, and both rely on Start having created it.
 */
#pragma warning disable 1591
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Weltezo.Acw.Ai;
using Weltezo.Titan;
using Weltezo.Titan.Dmx;
using Weltezo.Titan.Dfe;
using Weltezo.Titan.Fixtures;
using Weltezo.TitanMedia.AI;
using Weltezo.TitanMedia.Managers;
using Weltezo.Titan.PixelMapper.Dfe;
using System.ServiceModel;
using Weltezo.Acw.Dfe;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.FadeProcessing.Events;
using Weltezo.TitanMedia.Engine;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Weltezo.General.ExceptionHandling;
using LXProtocols.Acn.Rdm;

namespace Weltezo.TitanMedia
{
    /// <summary>
    /// This class provides the main object for configuring and interacting with the Titan Media Engine
    /// </summary>
    [ComSourceInterfaces(typeof(ITitanMediaCoreEvents))]
    [Guid("090285DF-0685-4893-A0A4-F2960815568A")]
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable]
    public class TitanMediaCore : MarshalByRefObject, ITitanMediaCore
    {
        TitanNetDiscoveryManager discovery;
        /// <summary>
        /// Shared context handed to each helper and service. It carries the factory settings, the
        /// event publisher, the DMX object and the callback stored through CallbackObject.
        /// </summary>
        Kennel fido;
        MediaEngineDatabase database;
        SntpManager sntpManager;

        DfeHubSink hubSink;
        /// <summary>
        /// Each service object here is paired with a ServiceHost that StartDfe opens and StopDfe
        /// closes and clears.
        /// </summary>
        ServiceHost hubSinkService;
        MediaEngine engine;
        ServiceHost dmxEngineService;
        ServiceHost mediaEngineService;
        FadeEngineStreaming engineStream;
        ServiceHost engineStreamService;
        AcwFadeEngineEventsBase engineEvents;
        ServiceHost engineEventsService;
        PixelMapEngineSink pixelMapEngine;
        ServiceHost pixelMapEngineService;
        DfeDmx dfeDmx;
        ServiceHost dfeDmxService;

        AIFadeOutputSink outputSink;
        /// <summary>
        /// Created with the instance. Initialize hooks its two events and sets its service type and
        /// a 10-second poll interval; Stop disposes it and sets it to null.
        /// </summary>
        LXProtocols.Acn.Helpers.SlpDeviceManager slpDeviceManager = new LXProtocols.Acn.Helpers.SlpDeviceManager();
        List<PatchFixtureInformation> fixtures = new List<PatchFixtureInformation>();

        /// <summary>
        /// While true, CallbackUpdate drops every update. It is set through
        /// SetBlockCallbackUpdates.
        /// </summary>
        bool BlockCallbackUpdates;

        /// <summary>
        /// Creates a new TitanMediaCore instance. This should be used for Titan/Azzurri production installations.
        /// </summary>
        /// <param name="factorySettings">Object defining the network settings to use.</param>
        public TitanMediaCore(MediaFactorySettings factorySettings, string deviceIdOverride, bool testMode)
        {
            // Production path: passing false skips exception-manager setup, unlike the COM
            // constructor.
            Initialize(deviceIdOverride, testMode, false, factorySettings);
        }

        /// <summary>
        /// Creates a new TitanMediaCore instance. This constructor is for COM interop.
        /// </summary>
        public TitanMediaCore()
        {
            // Uses all defaults: fresh factory settings, no device override, test mode off, and
            // the exception manager initialised.
            Initialize();
        }

        /// <summary>
        /// Settings are fixed first because every later step reads them. A device override also
        /// moves the temp folder to Titan\TitanMediaNode under the user's temp path. Test mode
        /// later makes StartDiscovery do nothing.
        /// </summary>
        void Initialize(string deviceIdOverride = null, bool testMode = false, bool initializeExceptions = true, MediaFactorySettings factorySettings = null)
        {
            FactorySettings = factorySettings != null ? factorySettings : new MediaFactorySettings() ;

            if (!string.IsNullOrEmpty(deviceIdOverride))
            {
                FactorySettings.DeviceId = deviceIdOverride;
                FactorySettings.TitanTempDirectory = Path.Combine(Path.GetTempPath(), @"Titan\TitanMediaNode");
            }

            if (testMode)
            {
                FactorySettings.IsTestOTron = true;
            }

            try
            {
                // SetWcfUrlPrefix stores the prefix with a leading slash, so it is trimmed here;
                // "/abc" is passed on as "abc".
                if (initializeExceptions)
                {
                    // Exception Manager is initialized here to avoid key violations when moving between AI and other projects that have different options.
                    ExceptionManager.Initialise(FactorySettings.WcfUrlPrefix.Trim('/'));
                }

                // The Kennel must exist before the helpers below, since each one is given it when
                // created.
                this.fido = new Kennel(this);
                this.fido.FixtureCueDataManager = new FixtureCueDataWritebackManager();

                this.sntpManager = new SntpManager() { Fido = this.fido };
                this.sntpManager.Initialise();

                // Have to initialise the database early because it will load in the moving light model templates.
                this.database = new MediaEngineDatabase() { Fido = this.fido };
                this.database.Initialise();

                this.outputSink = new AIFadeOutputSink(this.fido);

                // The fixture builder's library path is static, so the last core to initialise
                // sets it for the whole process.
                AIFixtureBuilder.PersonalityLibraryPath = fido.FactorySettings.FactoryFixtureLibraryPath;
                slpDeviceManager.UpdateComplete += slpDeviceManager_UpdateComplete;
                slpDeviceManager.UnhandledException += slpDeviceManager_UnhandledException;
                slpDeviceManager.PollInterval = TimeSpan.FromSeconds(10);
                slpDeviceManager.ServiceType = "service:titannode.weltezo";
            }
            catch (System.Configuration.ConfigurationErrorsException e)
            {
                // Only configuration errors are caught here. A message box names the
                // DotNetConfigurator.bat script under the current directory, then the exception is
                // rethrown, so construction still fails. Any other exception passes straight out.
                System.Windows.Forms.MessageBox.Show("TitanMediaCore failed to initialise.\nAi can continue to run but Synergy functionality won't work.\nTo resolve this close Ai and run:\n'" + System.IO.Path.Combine(System.Environment.CurrentDirectory, "System", "MSVC", "DotNetConfigurator.bat") + "'",
                    "TitanMediaCore failed to initialise!",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                throw e;
            }
        }

        #region ITitanMediaCore Members

        /// <summary>
        /// The port and prefix are formatted by the setters below; the device id is stored as
        /// given.
        /// </summary>
        public void SetAcwOptions(int port, string prefix, string deviceId)
        {
            SetWcfPortNumber(port);
            SetWcfUrlPrefix(prefix);
            FactorySettings.DeviceId = deviceId;
        }

        /// <summary>
        /// Asks for security failures to be thrown, then logs any exception. The caller therefore
        /// gets neither an error nor a result code.
        /// </summary>
        public void Start(ITitanMediaCoreEvents callback)
        {
            try
            {
                Start(callback, true);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Returns the security check result, where zero means Start ran to the end. A non-zero
        /// value is returned without starting anything, unless throwSecurityException is true, in
        /// which case it is thrown inside a SecurityException.
        /// </summary>
        public int Start(ITitanMediaCoreEvents callback, bool throwSecurityException)
        {
            var result = TitanKickStarter.CheckSecurity();
            if (result != 0)
            {
                if (throwSecurityException)
                {
                    throw new Weltezo.Titan.Security.SecurityException(string.Format("Security check returned {0}.", result));
                }

                return result;
            }

            BuildDirectoryStructure();

            // StartDfe runs on a pool thread while this thread waits, so a failure there comes
            // back wrapped in an AggregateException.
            Task.Run(() => StartDfe()).Wait();

            // For AI to create system surfaces we need this initial setup occur.
            this.database.New();

            // The engine exists only after StartDfe has run, so registration must follow it. Both
            // the MediaEngine and the Universe1 sinks point to the same output sink.
            engine.RegisterOutputSink(ControlOutputSink.MediaEngine, outputSink);
            engine.RegisterOutputSink(ControlOutputSink.Universe1, outputSink);
            engine.StartYourEngines();

            outputSink.StartPulseThread();

            // fido.EventPublisher is the same object that StartDfe hosts as the events service.
            fido.EventPublisher.StartPulse();

            // The callback is stored last, after the engine and the pulses are already running.
            CallbackObject = callback;

            return result;
        }

        /// <summary>
        /// Both outputs are the engine itself, so both are null before Start and after Stop.
        /// </summary>
        public void GetCacheReferencesForPrism(out ISurfaceCacheManager surfaceCacheManager, out IGroupMediaInfoCache groupMediaInfoCache)
        {
            surfaceCacheManager = engine;
            groupMediaInfoCache = engine;
        }

        public void StartDiscovery()
        {
            try
            {
                // In test mode discovery is skipped. Otherwise a new manager is built on each
                // call, and any failure is only logged.
                if (!FactorySettings.IsTestOTron)
                {
                    this.discovery = new TitanNetDiscoveryManager();
                    this.discovery.EngineType = DfeEngineType.TitanMediaNode;
                    this.discovery.Fido = this.fido;
                    this.discovery.Initialise();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Each step checks for null, so Stop can run before Start or more than once. Any exception
        /// is logged and ends the remaining steps, since one try block covers them all.
        /// </summary>
        public void Stop()
        {
            try
            {
                // Tell Prism that Ai has shut down
                this.CallbackObject = null;

                // Cease all background network services.
                if (this.slpDeviceManager != null)
                {
                    this.slpDeviceManager.Stop();
                    this.slpDeviceManager.Dispose();
                    this.slpDeviceManager = null;
                }

                if (discovery != null)
                {
                    discovery.Dispose();
                    discovery = null;
                }

                // Case the pulse timer down otherwise a dangling thread will stop ai from closing.
                if (outputSink != null)
                {
                    outputSink.StopPulseThread();
                }

                // Cease any network publishing of node information.
                StopDfe();

                // Kill the engine after the DFE has been shut down.
                if (engine != null)
                {
                    engine.Dispose();
                    engine = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }
        #endregion

        /// <summary>
        /// Opens seven service hosts, each with a named-pipe and a TCP endpoint built from the
        /// settings. With prefix "/abc" and port ":9000", the pipe base ends in Dfe/abc/ and the
        /// TCP base places ":9000" right after localhost. Binding names such as "AcwBinding" are
        /// looked up in the application configuration.
        /// </summary>
        protected void StartDfe()
        {
            string baseAddressPipe;
            string baseAddressTcp;
            // Start the Hub first because lots of other services need to know about it.
            baseAddressPipe = string.Format("net.pipe://localhost/Dfe{0}/", fido.FactorySettings.WcfUrlPrefix);
            baseAddressTcp = string.Format("net.tcp://localhost{0}/Dfe{1}/", fido.FactorySettings.WcfPortString, fido.FactorySettings.WcfUrlPrefix);
            hubSink = new MediaDfeHub(fido);
            hubSinkService = new ServiceHost(hubSink);
            hubSinkService.AddServiceEndpoint(typeof(IDfeHub), new NetNamedPipeBinding("AcwBinding"), new Uri(baseAddressPipe + "Hub"));
            // Only the hub's TCP endpoint uses the fail-fast binding; the other services use
            // reliable or streaming bindings.
            hubSinkService.AddServiceEndpoint(typeof(IDfeHub), new NetTcpBinding("AcwTcpFailFastBinding"), new Uri(baseAddressTcp + "Hub"));
            hubSinkService.Open();

            // Start services that will reference the hub
            engine = new MediaEngine(fido, hubSink);
            // The one engine object is hosted twice, as IFadeEngine and as IMediaEngine, at
            // different addresses.
            dmxEngineService = new ServiceHost(engine);
            dmxEngineService.AddServiceEndpoint(typeof(IFadeEngine), new NetNamedPipeBinding("AcwBinding"), new Uri(baseAddressPipe + "FadeEngine"));
            dmxEngineService.AddServiceEndpoint(typeof(IFadeEngine), new NetTcpBinding("AcwTcpReliableBinding"), new Uri(baseAddressTcp + "FadeEngine"));
            dmxEngineService.Open();

            mediaEngineService = new ServiceHost(engine);
            mediaEngineService.AddServiceEndpoint(typeof(Weltezo.Acw.Dfe.MediaProcessing.IMediaEngine), new NetNamedPipeBinding("AcwBinding"), new Uri(baseAddressPipe + "MediaEngine"));
            mediaEngineService.AddServiceEndpoint(typeof(Weltezo.Acw.Dfe.MediaProcessing.IMediaEngine), new NetTcpBinding("AcwTcpReliableBinding"), new Uri(baseAddressTcp + "MediaEngine"));
            mediaEngineService.Open();

            engineStream = new FadeEngineStreaming(fido, engine);
            engineStreamService = new ServiceHost(engineStream);
            // Only this contract uses the streaming bindings.
            engineStreamService.AddServiceEndpoint(typeof(IFadeEngineStreaming), new NetNamedPipeBinding("AcwStreamingBinding"), new Uri(baseAddressPipe + "FadeEngine/Streaming"));
            engineStreamService.AddServiceEndpoint(typeof(IFadeEngineStreaming), new NetTcpBinding("AcwTcpStreamingBinding"), new Uri(baseAddressTcp + "FadeEngine/Streaming"));
            engineStreamService.Open();

            engineEvents = fido.EventPublisher;
            engineEventsService = new ServiceHost(engineEvents);
            engineEventsService.AddServiceEndpoint(typeof(IFadeEngineEvents), new NetNamedPipeBinding("AcwBinding"), new Uri(baseAddressPipe + "FadeEngine/Events"));
            engineEventsService.AddServiceEndpoint(typeof(IFadeEngineEvents), new NetTcpBinding("AcwTcpReliableBinding"), new Uri(baseAddressTcp + "FadeEngine/Events"));
            engineEventsService.Open();

            pixelMapEngine = new PixelMapEngineSink(fido);
            pixelMapEngineService = new ServiceHost(pixelMapEngine);
            pixelMapEngineService.AddServiceEndpoint(typeof(Weltezo.Acw.Dfe.PixelMapper.IPixelMapperEngine), new NetNamedPipeBinding("AcwBinding"), new Uri(baseAddressPipe + "PixelMapperEngine"));
            pixelMapEngineService.AddServiceEndpoint(typeof(Weltezo.Acw.Dfe.PixelMapper.IPixelMapperEngine), new NetTcpBinding("AcwTcpReliableBinding"), new Uri(baseAddressTcp + "PixelMapperEngine"));
            pixelMapEngineService.Open();

            dfeDmx = new DfeDmx();
            // The cast throws if the Kennel's DMX object does not implement IDfeNodeDmx.
            dfeDmx.Initialise((IDfeNodeDmx)fido.Dmx);
            dfeDmxService = new ServiceHost(dfeDmx);
            dfeDmxService.AddServiceEndpoint(typeof(IDfeNodeDmx), new NetNamedPipeBinding("AcwBinding"), new Uri(baseAddressPipe + "DmxConfig"));
            dfeDmxService.AddServiceEndpoint(typeof(IDfeNodeDmx), new NetTcpBinding("AcwTcpReliableBinding"), new Uri(baseAddressTcp + "DmxConfig"));
            dfeDmxService.Open();
        }
        /// <summary>
        /// Closes the hosts in the order StartDfe opened them and clears each field. The streaming
        /// object is disposed before its host closes. The hub, pixel-map and DMX service objects
        /// are left as they are, and Stop disposes the engine after this returns.
        /// </summary>
        protected void StopDfe()
        {
            if (hubSinkService != null)
            {
                hubSinkService.Close();
                hubSinkService = null;
            }

            if (dmxEngineService != null)
            {
                dmxEngineService.Close();
                dmxEngineService = null;
            }

            if (mediaEngineService != null)
            {
                mediaEngineService.Close();
                mediaEngineService = null;
            }

            if (engineStream != null)
            {
                engineStream.Dispose();
                engineStream = null;
            }

            if (engineStreamService != null)
            {
                engineStreamService.Close();
                engineStreamService = null;
            }

            if (engineEventsService != null)
            {
                engineEventsService.Close();
                engineEventsService = null;
            }

            if (pixelMapEngineService != null)
            {
                pixelMapEngineService.Close();
                pixelMapEngineService = null;
            }

            if (dfeDmxService != null)
            {
                dfeDmxService.Close();
                dfeDmxService = null;
            }
        }

        void BuildDirectoryStructure()
        {
            // CreateDirectory does nothing when the folder already exists, so repeated Starts are
            // fine.
            Directory.CreateDirectory(this.fido.FactorySettings.TitanTempDirectory);
        }

        void slpDeviceManager_UpdateComplete(object sender, LXProtocols.Acn.Helpers.SlpUpdateEventArgs e)
        {
        }

        void slpDeviceManager_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The exception object is cast to Exception before it is logged.
            ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
        }

        /// <summary>
        /// Held on the Kennel rather than in this class, so every helper sharing the Kennel sees
        /// the current callback. Stop sets it to null.
        /// </summary>
        public ITitanMediaCoreEvents CallbackObject
        {
            get
            {
                return this.fido.MediaServer;
            }

            set
            {
                this.fido.MediaServer = value;
            }
        }

        #region ITitanMediaCore Members

        public void SynchroniseSurfaces()
        {
            // Patches two fixtures with four layers each through SetupFixtures.
            SetupFixtures(2, new List<int> { 4, 4 });
        }

        #endregion

        /// <summary>
        /// Gets the underlying Hub sink used by this TMC-based session.
        /// </summary>
        public DfeHubSink HubSink
        {
            get { return this.hubSink; }
        }

        /// <summary>
        /// Gets the underlying MediaEngine used by this TMC-based session.
        /// </summary>
        public MediaEngine Engine
        {
            get { return this.engine; }
        }

        #region ITitanMediaCore Members
        /// <summary>
        /// Ignored while updates are blocked or when no engine exists. An int that matches no named
        /// AcwMediaEngineChangeType value is logged as an ArgumentException rather than thrown.
        /// </summary>
        public void CallbackUpdate(int updateType, int surfaceId, int surfaceIndex, int layerIndex, int bankIndex, int mediaIndex)
        {
            if (BlockCallbackUpdates == false && this.engine != null)
            {
                if (Enum.IsDefined(typeof(Weltezo.Acw.Titan.Media.Events.AcwMediaEngineChangeType), updateType))
                {
                    this.engine.CallbackUpdate(
                        (Weltezo.Acw.Titan.Media.Events.AcwMediaEngineChangeType)updateType,
                        surfaceId,
                        surfaceIndex,
                        layerIndex,
                        bankIndex,
                        mediaIndex);
                }
                else
                {
                    ExceptionManager.LogException(new ArgumentException(
                        "Callback update type is not a member of 'AcwMediaEngineChangeType'.\n" +
                        String.Format("Update Type: {0}", updateType)),
                        System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        public void SetBlockCallbackUpdates(bool blockCallbackUpdates)
        {
            BlockCallbackUpdates = blockCallbackUpdates;
        }

        #endregion ITitanMediaCore Members

        #region Properties
        /// <summary>
        /// The setter is private, so only Initialize replaces the object; the Set methods below
        /// change its fields.
        /// </summary>
        internal MediaFactorySettings FactorySettings
        {
            get;
            private set;
        }
        #endregion

        #region Methods
        public void EnterTestMode()
        {
            FactorySettings.IsTestOTron = true;
        }

        public void SetWcfUrlPrefix(string prefix)
        {
            // "abc" becomes "/abc", the form StartDfe places after "Dfe" in the service addresses.
            FactorySettings.WcfUrlPrefix = string.Format("/{0}", prefix);
        }

        public void SetWcfPortNumber(int port)
        {
            // 9000 becomes ":9000", which StartDfe puts straight after localhost in the TCP
            // address.
            FactorySettings.WcfPortString = string.Format(":{0}", port);
        }

        public void SetDeviceIdOverride(int deviceId)
        {
            // DeskType is cut to a byte and deviceId is cast to uint, so -1 becomes 4294967295.
            // The UId's string form becomes the device id.
            var uid = new UId(0x5665, (byte)FactorySettings.DeskType, (uint)deviceId);
            FactorySettings.DeviceId = uid.ToString();
        }

        public void SetAcnGuid(Guid id)
        {
            FactorySettings.AcnGuid = id;
        }

        /// <summary>
        /// layerCount must hold at least fixtureCount entries, since entry i sets the layer count
        /// for fixture i. Each pass builds a fixture, takes a fixture id from the hub and pairs it
        /// with a DMX assignment built from the index, 1 and the MediaEngine sink. Start must have
        /// created the hub and the engine first.
        /// </summary>
        public void SetupFixtures(int fixtureCount, List<int> layerCount)
        {
            var dmxAssignments = new List<PatchFixtureInformation>(fixtureCount);

            for (var i = 0; i < fixtureCount; i++)
            {
                AIFixtureBuilder.Create(layerCount[i]);
                
                int fixtureId = hubSink.AllocateTitanId(EntityType.Fixture);
                dmxAssignments.Add(new PatchFixtureInformation
                {
                    FixtureId = fixtureId, DmxAddress = new Acw.DmxAssignment(i, 1, ControlOutputSink.MediaEngine)
                });
            }

            // The whole list is patched in one call after the loop, together with the factory
            // palette ids.
            engine.PatchFixtures(dmxAssignments, MockFactoryPaletteIds());
        }

        /// <summary>
        /// Copies the five factory palette id sets into the single object that PatchFixtures
        /// expects.
        /// </summary>
        AcwInternalPaletteInformation MockFactoryPaletteIds()
        {
            return new AcwInternalPaletteInformation()
            {
                ReleasePaletteIds = AcwFactoryPaletteIds.Release,
                LocatePaletteIds = AcwFactoryPaletteIds.Locate,
                LocateInvertedColourPaletteIds = AcwFactoryPaletteIds.LocateInvertedColour,
                HighlightPaletteIds = AcwFactoryPaletteIds.Highlight,
                LowlightPaletteIds = AcwFactoryPaletteIds.Lowlight
            };
        }
        #endregion
    }
}
