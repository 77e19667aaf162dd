/*
 * Builds and tears down the controller graph for a console panel and routes panel input into the
 * menu system. The constructor prepares settings and a debug window. InitialiseControllers creates
 * the show controller first, then creates each controller after the controllers its constructor
 * receives. The controller property setters dispose any replaced instance and, for most of them,
 * move show load/save/reset registration to the new one. AttachEvents sends panel hardware events
 * into MenuSystem.InjectInput, and SetScreenState creates screens on demand in one of three screen
 * managers. On Stop the engine's current session is written to an XML file, and
 * ConfigurePipeSession reads and deletes that file at the next start to resume the session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Show;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Debugger;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.Language;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Triggers;
using Weltezo.Screens.Gdi;
using Weltezo.Screens.Gdi.Screen;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Layout.WpfUsb;
using Weltezo.Screens.Touch.Controls;
using Weltezo.Screens.Touch.Controls.ColourPicker;
using Weltezo.Screens.Touch.Controls.EffectGridView;
using Weltezo.Screens.Touch.Controls.EventViewer;
using Weltezo.Screens.Touch.Controls.FixtureView;
using Weltezo.Screens.Touch.Controls.LayoutEditor;
using Weltezo.Screens.Touch.Controls.PhysicalOutputView;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;
using Weltezo.Screens.Touch.Controls.PixelMapperPreview;
using Weltezo.Screens.Touch.Controls.Session;
using Weltezo.Screens.Touch.Controls.ShapeView;
using Weltezo.Screens.Touch.Controls.UndoHistory;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Console.Dmx;
using Weltezo.Titan.Controllers.Console.Editor.Playbacks;
using Weltezo.Titan.Controllers.Console.MidiShowControl;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using Weltezo.Titan.Controllers.Console.Citp;
using Weltezo.Titan.Controllers.Console.PioneerDJ;
using Weltezo.Titan.Controllers.Media;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Users;
using PatchView = Weltezo.Screens.Touch.Controls.PatchView;
using Weltezo.Titan.Controllers.Console.CaptureVisualiser;

namespace Weltezo.Console
{
    /// <summary>
    /// Abstract panel manager that owns the console-side controllers and screen managers on top of
    /// PanelManagerBase. Controllers that take part in show load, save and reset should be swapped
    /// only through their properties, so that the show's registration always follows the live
    /// instance.
    /// </summary>
    public abstract class ConsolePanelManager : PanelManagerBase
    {
        /// <summary>
        /// Screen manager for WPF panel screens. RegisterWpfScreenControls and SetScreenState both
        /// use it, so it must be assigned before either of them runs. StopScreens disposes it and
        /// sets it to null.
        /// </summary>
        protected WpfScreenManager wpfScreens;

        /// <summary>
        /// Manager for GDI screens. SetScreenState uses it for screen items that are not of type
        /// usbScreen. StopScreens disposes and clears it.
        /// </summary>
        protected Weltezo.Screens.Layout.Gdi.GdiScreenManager gdiScreens;

        /// <summary>
        /// Manager for usbScreen items. It stays null until SetScreenState first meets such an
        /// item, and StopScreens disposes and clears it.
        /// </summary>
        protected WpfUsbScreenManager wpfUsbScreens;

        /// <summary>
        /// Decoder for the physical panel. It must be set before InitialiseControllers, because
        /// handle groups are read from it and the system, triggers, audio and Ups controllers all
        /// receive it.
        /// </summary>
        private PanelItemDecoder panelController;

        /// <summary>
        /// The controller fields from here on are meant to be written through their matching
        /// properties. Those setters dispose the previous instance and, for most of them, move show
        /// load/save/reset registration. Writing a field directly would skip both steps.
        /// </summary>
        private TriggersController triggers;

        private MidiShowControlController midiShowControlController;

        private PioneerDJController pioneerDJController;

        private CitpController citpController;

        private FaderController faderController;

        private LedController ledController;

        private SystemController system;

        private ReportsController reports;

        private PlaybackTimecodeEditor timecodeEditor;

        private ShellController shell;

        private SystemMonitorController systemMonitor;

        private PhysicalOutputController physicalOutputController;

        private DeviceInformationController devicesController;

        private NetworkInputController networkInputController;

        private AudioController audio;

        private UpsController ups;

        private RemoteActionScriptServerController remoteActionScriptServer;

        private CaptureVisualiserController captureVisualiser;

        private MediaController mediaController;

        /// <summary>
        /// Created only when the manager is not run as a service, so it stays null in service mode.
        /// </summary>
        private DebugWindow debugWindow;

        /// <summary>
        /// Default construction runs as a normal panel, not as a service.
        /// </summary>
        public ConsolePanelManager()
            : this(false)
        {
        }

        public ConsolePanelManager(bool runAsService)
            : base()
        {
            // In service mode none of the following runs: no settings provider is assigned here
            // and no debug window exists.
            if (!runAsService)
            {
                // Turned off for normal runs. ExportLanguagePack turns it back on when a language
                // export is requested on the command line.
                MenuLanguage.VerifyTranslation = false;

                // Runs before the provider is constructed, so the new provider is created only
                // after any stored user settings have been upgraded.
                ConsoleSettingsProvider.UpgradeUserSettings();
                var settingsProvider = new ConsoleSettingsProvider();
                SettingsProvider = settingsProvider;
                // The flag is only ever set to true here. A provider that is not automatable
                // leaves CodedUITestHelper.Automatable as it was.
                if (settingsProvider.Automatable)
                    CodedUITestHelper.Automatable = true;

                debugWindow = new DebugWindow();
            }
        }

        /// <summary>
        /// Plain accessor: unlike the controller properties below, setting it neither disposes the
        /// old decoder nor attaches events.
        /// </summary>
        public PanelItemDecoder PanelController
        {
            get
            {
                return panelController;
            }
            set
            {
                panelController = value;
            }
        }

        /// <summary>
        /// Replaces the triggers controller in three steps. The old controller is removed from the
        /// show's load/save/reset list and disposed, and any failure is logged as critical rather
        /// than thrown. The new controller is then stored and registered. Assigning null releases
        /// the current controller without registering anything, which StopControllers relies on.
        /// </summary>
        TriggersController Triggers
        {
            get
            {
                return triggers;
            }
            set
            {
                if (triggers != null)
                {
                    // Removal and disposal share one try block. If removal throws, the old
                    // controller is not disposed, but the new value is still stored and
                    // registered.
                    try
                    {
                        show.RemoveLoadSaveReset(triggers);

                        triggers.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                triggers = value;

                if (triggers != null)
                    show.RegisterToLoadSaveReset(triggers);
            }
        }

        /// <summary>
        /// Same replace pattern as Triggers: unregister and dispose the old controller inside one
        /// guarded block, then store and register the new one. A null value only releases the old
        /// one.
        /// </summary>
        MidiShowControlController MidiShowControlController
        {
            get
            {
                return midiShowControlController;
            }
            set
            {
                if (midiShowControlController != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(midiShowControlController);

                        midiShowControlController.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                midiShowControlController = value;

                if (midiShowControlController != null)
                    show.RegisterToLoadSaveReset(midiShowControlController);
            }
        }

        /// <summary>
        /// Same guarded unregister, dispose and register sequence as Triggers, applied to the
        /// PioneerDJ controller.
        /// </summary>
        PioneerDJController PioneerDJController
        {
            get
            {
                return pioneerDJController;
            }
            set
            {
                if (pioneerDJController != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(pioneerDJController);

                        pioneerDJController.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                pioneerDJController = value;

                if (pioneerDJController != null)
                    show.RegisterToLoadSaveReset(pioneerDJController);
            }
        }

        /// <summary>
        /// Same guarded replace pattern again, for the Citp controller. StopControllers clears it
        /// after the base stop.
        /// </summary>
        CitpController CitpController
        {
            get
            {
                return citpController;
            }
            set
            {
                if (citpController != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(citpController);

                        citpController.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                citpController = value;

                if (citpController != null)
                    show.RegisterToLoadSaveReset(citpController);
            }
        }

        /// <summary>
        /// Unlike the private controller properties, this setter checks the Show property first:
        /// assigning a non-null controller before the show controller exists throws. Only Dispose
        /// is guarded here. An exception from RemoveLoadSaveReset reaches the caller before the
        /// field is changed.
        /// </summary>
        protected FaderController Faders
        {
            get
            {
                return faderController;
            }
            set
            {
                if (Show == null && value != null)
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Led Controller");

                if (faderController != null)
                {
                    Show.RemoveLoadSaveReset(faderController);

                    try
                    {
                        faderController.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                faderController = value;

                if (faderController != null)
                    Show.RegisterToLoadSaveReset(faderController);
            }
        }

        /// <summary>
        /// Same ordering check and replace pattern as Faders. StopControllers clears this before
        /// calling the base stop, so the LED controller is unregistered and disposed ahead of the
        /// base controllers.
        /// </summary>
        protected LedController Leds
        {
            get
            {
                return ledController;
            }
            set
            {
                if (Show == null && value != null)
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Led Controller");

                if (ledController != null)
                {
                    Show.RemoveLoadSaveReset(ledController);

                    try
                    {
                        ledController.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                ledController = value;

                if (ledController != null)
                    Show.RegisterToLoadSaveReset(ledController);
            }
        }

        /// <summary>
        /// Requires Show in the same way as Faders. InitialiseControllers assigns it after Show
        /// exists, and StopControllers clears it only after the base stop has run.
        /// </summary>
        protected SystemController SystemControl
        {
            get
            {
                return system;
            }
            set
            {
                if (Show == null && value != null)
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before System Controller");

                if (system != null)
                {
                    Show.RemoveLoadSaveReset(system);

                    try
                    {
                        system.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                system = value;

                if (system != null)
                    Show.RegisterToLoadSaveReset(system);
            }
        }

        /// <summary>
        /// Reports, TimecodeEditor, Shell and SystemMonitor are not tied to the show. Their setters
        /// only dispose the previous instance, logging any failure, and then store the new value.
        /// </summary>
        protected ReportsController Reports
        {
            get
            {
                return reports;
            }
            set
            {
                if (reports != null)
                {
                    try
                    {
                        reports.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                reports = value;
            }
        }

        protected PlaybackTimecodeEditor TimecodeEditor
        {
            get
            {
                return timecodeEditor;
            }
            set
            {
                if (timecodeEditor != null)
                {
                    try
                    {
                        timecodeEditor.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                timecodeEditor = value;
            }
        }

        protected ShellController Shell
        {
            get
            {
                return shell;
            }
            set
            {
                if (shell != null)
                {
                    try
                    {
                        shell.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                shell = value;
            }
        }

        protected SystemMonitorController SystemMonitor
        {
            get
            {
                return systemMonitor;
            }
            set
            {
                if (systemMonitor != null)
                {
                    try
                    {
                        systemMonitor.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                systemMonitor = value;
            }
        }

        /// <summary>
        /// Same unregister, dispose and register pattern as Triggers, applied to the physical
        /// output controller.
        /// </summary>
        private PhysicalOutputController PhysicalOutputController
        {
            get
            {
                return physicalOutputController;
            }
            set
            {
                if (physicalOutputController != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(physicalOutputController);

                        physicalOutputController.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                physicalOutputController = value;

                if (physicalOutputController != null)
                    show.RegisterToLoadSaveReset(physicalOutputController);
            }
        }

        /// <summary>
        /// InitialiseControllers also hands this controller to Dmx, Titan and the physical output
        /// controller. Replacing it here does not update those references; only the field changes.
        /// </summary>
        private DeviceInformationController DeviceInformationController
        {
            get
            {
                return devicesController;
            }
            set
            {
                if (devicesController != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(devicesController);

                        devicesController.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                devicesController = value;

                if (devicesController != null)
                    show.RegisterToLoadSaveReset(devicesController);
            }
        }

        /// <summary>
        /// AttachEvents subscribes to NetworkInputController.StimulusEvent, so this must be set
        /// before AttachEvents runs.
        /// </summary>
        private NetworkInputController NetworkInputController
        {
            get
            {
                return networkInputController;
            }
            set
            {
                if (networkInputController != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(networkInputController);

                        networkInputController.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                networkInputController = value;

                if (networkInputController != null)
                    show.RegisterToLoadSaveReset(networkInputController);
            }
        }

        /// <summary>
        /// Audio is built from PanelController and Triggers, so InitialiseControllers creates it
        /// after both.
        /// </summary>
        private AudioController Audio
        {
            get { return audio; }
            set
            {
                if (audio != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(audio);

                        audio.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                audio = value;

                if (audio != null)
                    show.RegisterToLoadSaveReset(audio);
            }
        }
        /// <summary>
        /// Same replace pattern. Its constructor receives the event log controller, so
        /// InitialiseControllers creates EventLog before it.
        /// </summary>
        private UpsController Ups
        {
            get { return ups; }
            set
            {
                if (ups != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(ups);

                        ups.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                ups = value;

                if (ups != null)
                    show.RegisterToLoadSaveReset(ups);
            }
        }


        /// <summary>
        /// Replacing the server disposes the old one. The new server is started by
        /// InitialiseControllers calling StartServer, not by this setter.
        /// </summary>
        private RemoteActionScriptServerController RemoteActionScriptServer
        {
            get
            {
                return remoteActionScriptServer;
            }
            set
            {
                if (remoteActionScriptServer != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(remoteActionScriptServer);

                        remoteActionScriptServer.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                remoteActionScriptServer = value;

                if (remoteActionScriptServer != null)
                    show.RegisterToLoadSaveReset(remoteActionScriptServer);
            }
        }

        /// <summary>
        /// Same Show precondition as Faders, but it throws a plain Exception rather than
        /// ObvolinExpertPanelException.
        /// </summary>
        protected CaptureVisualiserController CaptureVisualiser
        {
            get { return captureVisualiser; }
            set
            {
                if (Show == null && value != null)
                    throw new Exception("Initialisation out of order: Create Show Controller before Capture Visualiser Controller");

                if (captureVisualiser != null)
                {
                    Show.RemoveLoadSaveReset(captureVisualiser);

                    try
                    {
                        captureVisualiser.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                captureVisualiser = value;

                if (captureVisualiser != null)
                    Show.RegisterToLoadSaveReset(captureVisualiser);
            }
        }

        /// <summary>
        /// The constructor takes many controllers, so this must run after fixtures, physical
        /// information, icons, handles, selection, playbacks, Dmx, Show, Titan and distributed
        /// properties exist. InitialiseControllers calls it after CreateDmxController. The session
        /// is set after the property assignment, so the setter registers the controller with the
        /// show before the session is attached.
        /// </summary>
        protected void CreateCaptureVisualiserController()
        {
            CaptureVisualiser = new CaptureVisualiserController(Fixtures, PhysicalInformation, Icons, Handles, Selection.ContextProgrammerSelection, Playbacks.Programmers, Dmx, Show, Titan, DistributedProperties);
            CaptureVisualiser.Session = Titan.Session;
        }


        /// <summary>
        /// Media only disposes the previous instance. It is not registered with the show, and
        /// StopControllers does not clear it.
        /// </summary>
        private MediaController Media
        {
            get { return mediaController; }
            set
            {
                if (mediaController != null)
                {
                    try
                    {
                        mediaController.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Critical);
                    }
                }

                mediaController = value;
            }
        }

        /// <summary>
        /// Read-only. Returns null when the manager was constructed in service mode.
        /// </summary>
        public DebugWindow DebugWindow
        {
            get
            {
                return debugWindow;
            }
        }

        /// <summary>
        /// Toggles the debug window: hides it if it is visible, otherwise shows it.
        /// </summary>
        [MenuAction("OpenDebugWindow")]
        public void OpenDebugWindow()
        {
            // Called from a non-UI thread, the method posts itself to the window's thread with
            // BeginInvoke and returns at once. The posted call then finds InvokeRequired false and
            // performs the toggle.
            if (DebugWindow.InvokeRequired)
            {
                DebugWindow.BeginInvoke((VoidHandler) OpenDebugWindow);
                return;
            }

            if (DebugWindow.Visible)
            {
                DebugWindow.Hide();
            }
            else
            {
                DebugWindow.Show();
            }
        }

        /// <summary>
        /// Resolves a full type name against the assembly that defines TitanEngineController.
        /// Assembly.GetType returns null when no such type exists there.
        /// </summary>
        private Type ValidateMenuType(string typeName)
        {
            return Assembly.GetAssembly(typeof(TitanEngineController)).GetType(typeName);
        }


        /// <summary>
        /// Disposes the GDI, WPF and USB screen managers in that order. Each disposal is guarded
        /// separately, so a failure in one is logged and the others are still disposed. Each field
        /// is set to null, so a second call does nothing.
        /// </summary>
        protected override void StopScreens()
        {
            if (gdiScreens != null)
            {
                try
                {
                    gdiScreens.Dispose();
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Critical);
                }

                gdiScreens = null;
            }

            if (wpfScreens != null)
            {
                try
                {
                    wpfScreens.Dispose();
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Critical);
                }

                wpfScreens = null;
            }

            if (wpfUsbScreens != null)
            {
                try
                {
                    wpfUsbScreens.Dispose();
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Critical);
                }

                wpfUsbScreens = null;
            }
        }

        /// <summary>
        /// Collects every manifest resource whose name ends in .amw and passes all the open streams
        /// to Vdu in one list. An assembly with no such resources yields an empty list. This method
        /// does not dispose the streams.
        /// </summary>
        protected void LoadWorkspacesFromAssembly(Assembly targetAssembly)
        {
            var factory = new List<Stream>();
            foreach (var resource in targetAssembly.GetManifestResourceNames())
            {
                if (resource.EndsWith(".amw"))
                {
                    factory.Add(targetAssembly.GetManifestResourceStream(resource));
                }
            }

            Vdu.LoadFactoryWorkspaces(factory);
        }

        /// <summary>
        /// Registers one ScreenControlFactory per WPF control type that layouts may place on a
        /// screen. wpfScreens must already exist. The method is virtual, so a derived panel can
        /// override the set.
        /// </summary>
        protected virtual void RegisterWpfScreenControls()
        {
            wpfScreens.AddControl<TriggersViewControl>(new ScreenControlFactory<TriggersViewControl>());
            wpfScreens.AddControl<PlaybackPagesDisplay>(new ScreenControlFactory<PlaybackPagesDisplay>());
            wpfScreens.AddControl<PlaybacksHandleDisplay>(new ScreenControlFactory<PlaybacksHandleDisplay>());
            wpfScreens.AddControl<Weltezo.Screens.Touch.Controls.Shapes.KeyFrameBuilderDisplay>(new ScreenControlFactory<Weltezo.Screens.Touch.Controls.Shapes.KeyFrameBuilderDisplay>());
            wpfScreens.AddControl<IpcgbesDisplay>(new ScreenControlFactory<IpcgbesDisplay>());
            wpfScreens.AddControl<HandlePane>(new ScreenControlFactory<HandlePane>());
            wpfScreens.AddControl<WorkspacePane>(new ScreenControlFactory<WorkspacePane>());
            wpfScreens.AddControl<FixturesChannelGrid>(new ScreenControlFactory<FixturesChannelGrid>());
            wpfScreens.AddControl<PlaybackCueView>(new ScreenControlFactory<PlaybackCueView>());
            wpfScreens.AddControl<PaletteView>(new ScreenControlFactory<PaletteView>());
            wpfScreens.AddControl<ShapeWheel>(new ScreenControlFactory<ShapeWheel>());
            wpfScreens.AddControl<LevelView>(new ScreenControlFactory<LevelView>());
            wpfScreens.AddControl<EditorStatusBar>(new ScreenControlFactory<EditorStatusBar>());
            wpfScreens.AddControl<AttributeWindow>(new ScreenControlFactory<AttributeWindow>());
            wpfScreens.AddControl<HudHost>(new ScreenControlFactory<HudHost>());
            wpfScreens.AddControl<HeaderControl>(new ScreenControlFactory<HeaderControl>());
            wpfScreens.AddControl<ColourIndicatorControl>(new ScreenControlFactory<ColourIndicatorControl>());
            wpfScreens.AddControl<LoadingShowControl>(new ScreenControlFactory<LoadingShowControl>());
            wpfScreens.AddControl<ColourPicker>(new ScreenControlFactory<ColourPicker>());
            wpfScreens.AddControl<ButtonControl>(new ScreenControlFactory<ButtonControl>());
            wpfScreens.AddControl<TextEditControl>(new ScreenControlFactory<TextEditControl>());
            wpfScreens.AddControl<AttributeWheelView>(new ScreenControlFactory<AttributeWheelView>());
            wpfScreens.AddControl<TimesAttributeWheelView>(new ScreenControlFactory<TimesAttributeWheelView>());
            wpfScreens.AddControl<Weltezo.Screens.Touch.Controls.ExchangeMappingWheelView>(new ScreenControlFactory<Weltezo.Screens.Touch.Controls.ExchangeMappingWheelView>());
            wpfScreens.AddControl<VisualiserAttributeWheelView>(new ScreenControlFactory<VisualiserAttributeWheelView>());
            wpfScreens.AddControl<WaitingScreen>(new ScreenControlFactory<WaitingScreen>());
            wpfScreens.AddControl<PlaybackViewControl>(new ScreenControlFactory<PlaybackViewControl>());
            wpfScreens.AddControl<ShapeListControl>(new ScreenControlFactory<ShapeListControl>());
            wpfScreens.AddControl<Wheels>(new ScreenControlFactory<Wheels>());
            wpfScreens.AddControl<Weltezo.Screens.Touch.Controls.LayoutWheelView>(new ScreenControlFactory<Weltezo.Screens.Touch.Controls.LayoutWheelView>());
            wpfScreens.AddControl<TimecodeDisplay>(new ScreenControlFactory<TimecodeDisplay>());
            wpfScreens.AddControl<DmxView>(new ScreenControlFactory<DmxView>());
            wpfScreens.AddControl<DmxSettings>(new ScreenControlFactory<DmxSettings>());
            wpfScreens.AddControl<SynergySettings>(new ScreenControlFactory<SynergySettings>());
            wpfScreens.AddControl<TitanNetAssignmentControl>(new ScreenControlFactory<TitanNetAssignmentControl>());
            wpfScreens.AddControl<ShowLibrary>(new ScreenControlFactory<ShowLibrary>());
            wpfScreens.AddControl<LayoutEditor>(new ScreenControlFactory<LayoutEditor>());
            wpfScreens.AddControl<EffectEditor>(new ScreenControlFactory<EffectEditor>());
            wpfScreens.AddControl<PixelMapPreview>(new ScreenControlFactory<PixelMapPreview>());
            wpfScreens.AddControl<ActivePlaybacksViewControl>(new ScreenControlFactory<ActivePlaybacksViewControl>());
            wpfScreens.AddControl<PatchView>(new ScreenControlFactory<PatchView>());
            wpfScreens.AddControl<FixtureView>(new ScreenControlFactory<FixtureView>());
            wpfScreens.AddControl<Weltezo.Screens.Touch.Controls.ShapeView.ShapeView>(new ScreenControlFactory<Weltezo.Screens.Touch.Controls.ShapeView.ShapeView>());
            wpfScreens.AddControl<ShapeFixtureView>(new ScreenControlFactory<ShapeFixtureView>());
            wpfScreens.AddControl<PixelEffectView>(new ScreenControlFactory<PixelEffectView>());
            wpfScreens.AddControl<KeyFrameShapeView>(new ScreenControlFactory<KeyFrameShapeView>());
            wpfScreens.AddControl<SessionBrowserView>(new ScreenControlFactory<SessionBrowserView>());
            wpfScreens.AddControl<ConnectionSettingsScreen>(new ScreenControlFactory<ConnectionSettingsScreen>());
            wpfScreens.AddControl<ConnectionLostScreen>(new ScreenControlFactory<ConnectionLostScreen>());
            wpfScreens.AddControl<ShowFileBrowserControl>(new ScreenControlFactory<ShowFileBrowserControl>());
            wpfScreens.AddControl<Weltezo.Screens.Touch.Controls.ChaseWheelDisplay>(new ScreenControlFactory<Weltezo.Screens.Touch.Controls.ChaseWheelDisplay>());
            wpfScreens.AddControl<Weltezo.Screens.Touch.Controls.CueListWheelDisplay>(new ScreenControlFactory<Weltezo.Screens.Touch.Controls.CueListWheelDisplay>());
            wpfScreens.AddControl<Weltezo.Screens.Touch.Controls.SpeedMasterWheelDisplay>(new ScreenControlFactory<Weltezo.Screens.Touch.Controls.SpeedMasterWheelDisplay>());
            wpfScreens.AddControl<TimelineWheelDisplay>(new ScreenControlFactory<TimelineWheelDisplay>());
            wpfScreens.AddControl<EventLogViewerControl>(new ScreenControlFactory<EventLogViewerControl>());
            wpfScreens.AddControl<TitanNetBackupStatusScreen>(new ScreenControlFactory<TitanNetBackupStatusScreen>());
            wpfScreens.AddControl<ReferencingPlaybacksViewControl>(new ScreenControlFactory<ReferencingPlaybacksViewControl>());
            wpfScreens.AddControl<KeyHardware>(new ScreenControlFactory<KeyHardware>());
            wpfScreens.AddControl<FaderHardware>(new ScreenControlFactory<FaderHardware>());
            wpfScreens.AddControl<VirtualWheelControl>(new ScreenControlFactory<VirtualWheelControl>());
            wpfScreens.AddControl<SetListViewControl>(new ScreenControlFactory<SetListViewControl>());
            wpfScreens.AddControl<NetworkAdapterView>(new ScreenControlFactory<NetworkAdapterView>());
            wpfScreens.AddControl<CurrentSessionView>(new ScreenControlFactory<CurrentSessionView>());
            wpfScreens.AddControl<PerformanceView>(new ScreenControlFactory<PerformanceView>());
            wpfScreens.AddControl<PhysicalOutputView>(new ScreenControlFactory<PhysicalOutputView>());
            wpfScreens.AddControl<AudioView>(new ScreenControlFactory<AudioView>());
            wpfScreens.AddControl<FixtureIntensityViewControl>(new ScreenControlFactory<FixtureIntensityViewControl>());
            wpfScreens.AddControl<UndoHistoryControl>(new ScreenControlFactory<UndoHistoryControl>());
            wpfScreens.AddControl<RootHistoryControl>(new ScreenControlFactory<RootHistoryControl>());
            wpfScreens.AddControl<Weltezo.Screens.Touch.MenuView>(new ScreenControlFactory<Weltezo.Screens.Touch.MenuView>());
            wpfScreens.AddControl<SoftKeyMenuView>(new ScreenControlFactory<SoftKeyMenuView>());
            wpfScreens.AddControl<ContextMenuView>(new ScreenControlFactory<ContextMenuView>());
            wpfScreens.AddControl<PromptView>(new ScreenControlFactory<PromptView>());
            wpfScreens.AddControl<PromptImageView>(new ScreenControlFactory<PromptImageView>());
            wpfScreens.AddControl<UserSettingsViewControl>(new ScreenControlFactory<UserSettingsViewControl>());
            wpfScreens.AddControl<CaptureVisualiserControl>(new ScreenControlFactory<CaptureVisualiserControl>());
            wpfScreens.AddControl<CaptureSettingsControl>(new ScreenControlFactory<CaptureSettingsControl>());
            wpfScreens.AddControl<CaptureSettingsShowControl>(new ScreenControlFactory<CaptureSettingsShowControl>());
            wpfScreens.AddControl<CaptureSettingsStageControl>(new ScreenControlFactory<CaptureSettingsStageControl>());
            wpfScreens.AddControl<TimelineViewControl>(new ScreenControlFactory<TimelineViewControl>());
            wpfScreens.AddControl<MediaBrowserControl>(new ScreenControlFactory<MediaBrowserControl>());
            wpfScreens.AddControl<VideoMultiViewControl>(new ScreenControlFactory<VideoMultiViewControl>());
            wpfScreens.AddControl<PioneerDJViewControl>(new ScreenControlFactory<PioneerDJViewControl>());
            wpfScreens.AddControl<PlaybackGroupsView>(new ScreenControlFactory<PlaybackGroupsView>());
            wpfScreens.AddControl<HandleOptionsView>(new ScreenControlFactory<HandleOptionsView>());
            wpfScreens.AddControl<FeatureSelectionBar>(new ScreenControlFactory<FeatureSelectionBar>());
            wpfScreens.AddControl<ConnectedSequenceDisplay>(new ScreenControlFactory<ConnectedSequenceDisplay>());

            // ConsoleStatus is registered last, after the shared set.
            wpfScreens.AddControl<ConsoleStatus>(new ScreenControlFactory<ConsoleStatus>());
        }

        /// <summary>
        /// Registers menu action and provider types with the menu executor. Two different types
        /// named PatchView appear: the GDI one, written with its full name, and the touch control
        /// through the using alias. Some registrations pass a name string alongside the type.
        /// </summary>
        protected virtual void RegisterKnownProviders()
        {
            MenuSystem.Executor.RegisterKnownActions(typeof(Weltezo.Screens.Gdi.Screen.PatchView));
            MenuSystem.Executor.RegisterKnownActions(typeof (CueListView));
            MenuSystem.Executor.RegisterKnownActions(typeof(MenuDisplay));
            MenuSystem.Executor.RegisterKnownActions(typeof(FileListView));
            MenuSystem.Executor.RegisterKnownActions(typeof(HandleView));
            MenuSystem.Executor.RegisterKnownProvider(typeof(EffectEditor));
            MenuSystem.Executor.RegisterKnownActions(typeof(FixtureController));
            MenuSystem.Executor.RegisterKnownActions(typeof(Weltezo.Screens.Touch.Controls.ShapeView.ShapeView), "ShapeView");
            MenuSystem.Executor.RegisterKnownActions(typeof(ShapeFixtureView), "ShapeFixtureView");
            MenuSystem.Executor.RegisterKnownActions(typeof(SoftKeyMenuView), "Menu.Primary.CurrentMenu");
            MenuSystem.Executor.RegisterKnownActions(typeof(ShowLibrary), "ShowLibrary");
            MenuSystem.Executor.RegisterKnownActions(typeof(PatchView), "PatchViewControl");
            MenuSystem.Executor.RegisterKnownActions(typeof(FixtureIntensityViewControl), "FixtureIntensityViewControl");
            MenuSystem.Executor.RegisterKnownProvider(typeof (DmxSettings));
            MenuSystem.Executor.RegisterKnownProvider(typeof (TimelineViewControl));
        }


        protected override void CreateIconController()
        {
            // Uses the WPF icon controller. Its session is set before UseController is called.
            Icons = new WpfIconController();
            Icons.Session = Session;
            this.UseController(Icons);
        }

        /// <summary>
        /// Must be set before CreateKeyboardController, which passes it to the keyboard controller.
        /// </summary>
        protected KeyboardInputPlugin KeyboardPlugin { get; set; }
        /// <summary>
        /// Passes in the plugin, the UI thread invoke delegate, a flag that is true when the Titan
        /// shell is not running, and the current Commands and Settings. Commands is created in
        /// InitialiseControllers, so this must run afterwards to pass a non-null value.
        /// </summary>
        protected void CreateKeyboardController()
        {
            Keyboard = new KeyboardController(KeyboardPlugin, UIThreadInvokeDelegate, !IsTitanShellRunning(), Commands, Settings);
        }

        /// <summary>
        /// Forwards continuous wheel movement as OnValueChanged. The menu item name joins item name
        /// and index, so ItemName Wheel with Index 2 gives Wheel.2. rawValue and the value given to
        /// LevelAdjust.Delta are both multiplied by LevelScaleFactor, while value itself is sent
        /// unscaled.
        /// </summary>
        private void PanelItemDecoder_WheelMoved(object sender, PanelItemEventArgs e)
        {
            MenuSystem.InjectInput(MenuEventTypes.OnValueChanged, string.Format("{0}.{1}", e.ItemName, e.Index), e.Group, e.Index, new ActionParameter("value", e.Value), new ActionParameter("rawValue", e.RawValue*e.LevelScaleFactor), new ActionParameter("level", LevelAdjust.Delta(e.Value*e.LevelScaleFactor, true)), new ActionParameter("timeDelta", e.TimeDelta));
        }

        /// <summary>
        /// Chooses the event from the sign of Value: -1 gives OnStepPrevious, while 0 or any
        /// positive value gives OnStepNext. Both events carry the same name, group, index and
        /// parameters.
        /// </summary>
        private void PanelItemDecoder_WheelStepped(object sender, PanelItemEventArgs e)
        {
            if (e.Value < 0)
                MenuSystem.InjectInput(MenuEventTypes.OnStepPrevious, string.Format("{0}.{1}", e.ItemName, e.Index), e.Group, e.Index, new ActionParameter("value", e.Value), new ActionParameter("oldValue", e.OldValue), new ActionParameter("timeDelta", e.TimeDelta));
            else
                MenuSystem.InjectInput(MenuEventTypes.OnStepNext, string.Format("{0}.{1}", e.ItemName, e.Index), e.Group, e.Index, new ActionParameter("value", e.Value), new ActionParameter("oldValue", e.OldValue), new ActionParameter("timeDelta", e.TimeDelta));
        }

        /// <summary>
        /// Button release, the counterpart of PanelItems_KeyDown. Both name the item as name.index
        /// and carry the time stamp.
        /// </summary>
        private void PanelItemDecoder_KeyUp(object sender, PanelItemEventArgs e)
        {
            MenuSystem.InjectInput(MenuEventTypes.OnButtonUp, string.Format("{0}.{1}", e.ItemName, e.Index), e.Group, e.Index, new ActionParameter("value", e.Value), new ActionParameter("oldValue", e.OldValue), new ActionParameter("timeStamp", e.TimeStamp));
        }

        /// <summary>
        /// Faders are named by ItemName alone, without the index suffix that keys and wheels get.
        /// The level parameter comes from LevelAdjust.LevelMatch of the old and new values.
        /// </summary>
        private void PanelItems_ValueChanged(object sender, PanelItemEventArgs e)
        {
            MenuSystem.InjectInput(MenuEventTypes.OnFaderChange, e.ItemName, e.Group, e.Index, new ActionParameter("value", e.Value), new ActionParameter("oldValue", e.OldValue), new ActionParameter("level", LevelAdjust.LevelMatch(e.OldValue, e.Value)));
        }

        /// <summary>
        /// Sends an item's initial value as OnValueInitialise, again named by ItemName alone.
        /// </summary>
        private void PanelItemDecoder_ValueInitialise(object sender, PanelItemEventArgs e)
        {
            MenuSystem.InjectInput(MenuEventTypes.OnValueInitialise, e.ItemName, e.Group, e.Index, new ActionParameter("value", e.Value), new ActionParameter("oldValue", e.OldValue));
        }

        private void PanelItems_KeyDown(object sender, PanelItemEventArgs e)
        {
            MenuSystem.InjectInput(MenuEventTypes.OnButtonDown, string.Format("{0}.{1}", e.ItemName, e.Index), e.Group, e.Index, new ActionParameter("value", e.Value), new ActionParameter("oldValue", e.OldValue), new ActionParameter("timeStamp", e.TimeStamp));
        }

        /// <summary>
        /// Shared by the panel decoder and the network input controller. It tags the input with
        /// InputSources.Stimulus, names it by the stimulus class name, and passes the whole
        /// StimulusData object as value.
        /// </summary>
        private void PanelItems_StimulusEvent(object sender, StimulusEventArgs e)
        {
            MenuSystem.InjectInput(InputSources.Stimulus, MenuEventTypes.OnValueChanged, e.StimulusData.ClassName, e.StimulusData.Group, e.StimulusData.Index, new ActionParameter("value", e.StimulusData), new ActionParameter("timeStamp", e.StimulusData.TimeStamp));
        }

        /// <summary>
        /// PanelItemDecoder here is the type name, so these are its static events. Calling this
        /// twice adds each handler twice, and every input would then be injected twice.
        /// NetworkInputController and PanelController must both be set before the call.
        /// </summary>
        protected void AttachEvents()
        {
            PanelItemDecoder.KeyDown += PanelItems_KeyDown;

            PanelItemDecoder.KeyUp += PanelItemDecoder_KeyUp;

            PanelItemDecoder.ValueChanged += PanelItems_ValueChanged;

            PanelItemDecoder.ValueInitialise += PanelItemDecoder_ValueInitialise;

            PanelItemDecoder.WheelStepped += PanelItemDecoder_WheelStepped;

            PanelItemDecoder.WheelMoved += PanelItemDecoder_WheelMoved;

            PanelItemDecoder.StimulusEvent += PanelItems_StimulusEvent;

            NetworkInputController.StimulusEvent += PanelItems_StimulusEvent;

            // Once the handlers are in place, the panel is asked to refresh its watch menu state.
            PanelController.RefreshWatchPanelMenuState();
        }

        /// <summary>
        /// Returns false when no panel decoder is set; otherwise returns whatever the decoder
        /// reports.
        /// </summary>
        public bool IsUsbExpertConnected()
        {
            if (PanelController == null)
                return false;

            return PanelController.IsConnected();
        }

        /// <summary>
        /// Show is created first because the Faders, Leds, SystemControl and CaptureVisualiser
        /// setters throw without it. Each later constructor receives controllers made earlier in
        /// this method. PanelController must already be set, since handle groups are read from it.
        /// </summary>
        protected override void InitialiseControllers()
        {
            Show = new ShowController(Titan);
            // The session's section name and version come from the show controller, so they are
            // copied as soon as it exists.
            Titan.Session.SectionName = Show.SectionName;
            Titan.Session.SectionVersion = Show.SectionVersion;
            DistributedProperties = new DistributedPropertiesController();
            DistributedProperties.Session = Titan.Session;
            // Settings needs DistributedProperties, and the show receives the settings once they
            // exist.
            Settings = new SettingsController(SettingsProvider, DistributedProperties);
            Show.UserSettings = Settings;
            Settings.Session = Titan.Session;
            CreateIconController();
            CreateHandleController();
            Handles.Initialise(PanelController.HandleGroups.Values);

            Users = new UserController(Handles, Settings) {Session = Session, PropertiesController = DistributedProperties};
            CreateConnectedHandleController(Users);

            CreateProfileController(Settings);
            CreatePhysicalInformationController();
            Fixtures = new FixtureController(Handles, Settings, Titan, DistributedProperties);
            UseController(Fixtures);
            ExchangeController = new FixtureExchangeController(Fixtures);
            CreateHistoryController(DistributedProperties);
            CreateFixtureSelection();
            CreateUserMacroController();
            Masks = new MaskController(DistributedProperties);
            Groups = new GroupController(Handles, Fixtures, Selection);
            CreatePixelMapController();
            CreatePlaybackController();
            CreatePlaybackGroupController();
            CreateShapeController();
            CreateKeyFrameShapeController();
            PlaybackEditor = new PlaybackEditorController(Handles, Playbacks, Fixtures, Settings, Masks, Selection, UserMacros, Titan);
            // Playbacks gets the editor reference before Playbacks.Start runs a few steps later.
            Playbacks.EditorController = PlaybackEditor;
            Timecode = new TimecodeController( Playbacks, DistributedProperties, Handles);
            TimecodeEditor=new PlaybackTimecodeEditor(Fixtures,Playbacks, Timecode, PlaybackEditor.CueFixtureSelection, PlaybackEditor.CueSelectionEditor);
            CreateTimelineController();
            TitanSurfaces = new TitanSurfaceController(DistributedProperties, Fixtures, Handles){Session = Session};
            Editor = new EditorController(Fixtures, Groups, Handles, Settings, Masks, Selection, History, Playbacks.Programmers, PixelMapper, Shapes, Playbacks, KeyFrameShapes, DistributedProperties, Fixtures.Patch, PhysicalInformation, Timelines, Timecode, TitanSurfaces);
            // Started only after Editor and the pixel mapper exist, since both are passed in.
            Playbacks.Start(Editor, PixelMapper);
            CreateMastersController();
            CreateDmxController();
            CreateUnfoldController();
            // Needs Dmx and Playbacks.Programmers, so it follows CreateDmxController.
            CreateCaptureVisualiserController();
            
            CreateVduController();
            Vdu.Session = Session;
            WheelController = new WheelController(Playbacks.ConnectedPlaybackController, ConnectedHandleController, DistributedProperties);
            CreateNetworkController();
            PatchViews = new PatchViewController(Handles, Fixtures, Editor);
            Commands = new CommandController(Fixtures, Editor, Groups, Handles, Playbacks, ConnectedHandleController);
            Commands.PlaybackEditor = PlaybackEditor;
            PaletteEditor = new PaletteEditorController(Handles, Playbacks, Fixtures, Settings, Masks, Selection, History);
            CreateRdmController();
            Reports = new ReportsController(Session, Settings);
            SetList = new SetListController(Session, Vdu, UserMacros, Icons, Handles);
            ShowImport = new ShowImportController(Handles, Playbacks, Fixtures, Groups, Users, Playbacks.Palettes, Profiles, Titan);
            ShowImport.Session = Session;
            EventLog = new EventLogController(){Session = Session};
            // SystemControl requires Show. WireSystemProperties runs right after it, once the
            // system controller exists.
            SystemControl = new SystemController(PanelController, Profiles, Show, Titan, PCEditorMode){Session = Session};
            WheelController.WireSystemProperties();
            Triggers = new TriggersController(Handles, PanelController, DistributedProperties);
            Triggers.Session = Session;
            MidiShowControlController = new MidiShowControlController(Playbacks, DistributedProperties, ConnectedHandleController);
            PioneerDJController = new PioneerDJController(Session);
            CitpController = new CitpController(Selection, Fixtures);
            Shell = new ShellController();
            DeviceInformationController = new DeviceInformationController() { Session = Titan.Session };
            SystemMonitor = new SystemMonitorController() { Session = Titan.Session };
            PhysicalOutputController = new PhysicalOutputController() { EngineController = Titan, DeviceController = DeviceInformationController, DmxController = Dmx };
            NetworkInputController = new NetworkInputController();
            // Dmx and Titan receive the device information controller only after it and the
            // physical output controller have been created.
            Dmx.DeviceInfoController = DeviceInformationController;
            Titan.DeviceInfoController = DeviceInformationController;
            Audio = new AudioController(PanelController, Triggers);
            Media = new MediaController(DistributedProperties, Fixtures, Handles){Session = Session};
            Ups = new UpsController(PanelController, Settings, Titan, EventLog);
            RemoteActionScriptServer = new RemoteActionScriptServerController() { MenuSystem = MenuSystem, UserMacros = UserMacros };
            // The server is started here, during initialisation, rather than by its property
            // setter.
            RemoteActionScriptServer.StartServer();
            PatchViewGrids.Instance.Initialise();
            
            TelemetryController = new TelemetryController();

            CreateHandleOptionEditors();


            WindowsController = new WindowsController(MenuSystem);
            WidgetsController = new WidgetsController(MenuSystem);
        }

        protected override string GetHardwareIdentifier()
        {
            return ConsoleSettingsProvider.PanelGuid;
        }

        /// <summary>
        /// Takes the base load order and inserts SystemControl immediately before Handles, so
        /// SystemControl loads first of the two. If Handles were missing from the list, IndexOf
        /// would return -1 and Insert would throw ArgumentOutOfRangeException. The console-only
        /// controllers are then appended in the order listed.
        /// </summary>
        protected override List<Controller> GetControllersInLoadOrder()
        {
            var startupControllers = base.GetControllersInLoadOrder();
            startupControllers.Insert(startupControllers.IndexOf(Handles), SystemControl);

            startupControllers.Add(NetworkInputController);
            startupControllers.Add(Triggers);
            startupControllers.Add(Leds);
            startupControllers.Add(Audio);
            startupControllers.Add(Media);
            startupControllers.Add(RemoteActionScriptServer);
            startupControllers.Add(CaptureVisualiser);
            startupControllers.Add(PioneerDJController);
            startupControllers.Add(CitpController);
            return startupControllers;
        }

        /// <summary>
        /// Leds and Triggers are cleared before the base stop and the rest after it. Each null
        /// assignment goes through the property setter, which disposes the old instance and, where
        /// that setter does so, unregisters it from the show.
        /// </summary>
        protected override void StopControllers()
        {
            Leds = null;
            Triggers = null;

            base.StopControllers();

            SystemControl = null;
            Reports = null;
            Shell = null;
            TimecodeEditor = null;
            DeviceInformationController = null;
            PhysicalOutputController = null;
            NetworkInputController = null;
            RemoteActionScriptServer = null;
            CaptureVisualiser = null;
            PioneerDJController = null;
            CitpController = null;
        }

        /// <summary>
        /// Forwards the startup state carried by the connection event to ConnectToTitan.
        /// </summary>
        protected override void titan_Connected(object sender, Weltezo.Titan.Controllers.Handles.EventArgs<TitanEngineController.StartupStates> e)
        {
            ConnectToTitan(e.Data);
        }

        /// <summary>
        /// Panel state is reset before a show loads and refreshed by OnLoadFinished afterwards.
        /// </summary>
        protected override void OnPreviewLoad()
        {
            PanelController.ResetPanelState();
        }

        protected override void OnLoadFinished()
        {
            PanelController.RefreshPanelState();
        }

        /// <summary>
        /// Runs the base handling first. It then blocks the calling thread until the panel refresh
        /// finishes or the wait runs out, keeping the load progress bar moving meanwhile.
        /// </summary>
        protected override void show_LoadShowFinished(object sender, EventArgs e)
        {
            base.show_LoadShowFinished(sender, e);

            var progressInformation = new LoadShowProgressInformation { InfoType = AcwLoadShowProgressType.ClearingConsolePanelItems, Value = 0 };
            // Whilst the panel is refreshing, continue to update the progress bar.
            if (PanelController.PanelRefreshInProgress)
            {
                // A starting value of 0 is reported only if a refresh is already under way.
                UpdateLoadProgressBar(progressInformation, 0);
            }

            // Allows up to 201 polls of 200 ms. Progress after each sleep is (200 - iteration) /
            // 200. After the first sleep iteration is 199, giving 0.005; after the last it is -1,
            // giving 1.005, which Math.Min caps at 1.
            int iteration = 200;
            while (PanelController.PanelRefreshInProgress && iteration >= 0)
            {
                Thread.Sleep(200);
                iteration--;
                UpdateLoadProgressBar(progressInformation, Math.Min(1, ((200 - iteration) / 200f)));

            }

            // iteration only drops below zero when the polls ran out while the refresh was still
            // in progress. The exception is thrown and caught at once so that ExceptionManager
            // logs it as an error, and the load carries on.
            if (iteration < 0)
            {
                try
                {
                    throw new ObvolinExpertPanelException("Abandoned waiting for a panel refresh on load or new show - waited more than 30s");
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Disposes the decoder and logs any failure. The PanelController property keeps its
        /// reference.
        /// </summary>
        protected override void StopPanel()
        {
            if (PanelController != null)
            {
                try
                {
                    PanelController.Dispose();
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Critical);
                }
            }
        }

        public override IConsoleSettingsProvider SettingsProvider { get; set; }

        /// <summary>
        /// Builds the client id from GetHardwareIdentifier, which returns the panel GUID from the
        /// console settings. It then sets the poll interval to 5000 and configures the named pipe
        /// session.
        /// </summary>
        protected override void InitialiseSession()
        {
            base.InitialiseSession();
            Titan.ClientId = new AcwClientId(GetHardwareIdentifier());
            Titan.PollInterval = 5000;
            ConfigurePipeSession();
        }

        /// <summary>
        /// Adds a named pipe session, then tries to resume the session saved by SaveShutdownFile.
        /// The new pipe session becomes current, and the engine is told that loading shutdown data
        /// failed, in any of these cases: the file is absent or unreadable, it has no matching
        /// node, or loading returns false.
        /// </summary>
        protected void ConfigurePipeSession()
        {
            var wcfSession = new TitanWcfNamedPipeSession();
            Titan.AddSession(wcfSession);

            bool usedRecovered = false;
            try
            {
                var shutdownFilename = GetShutdownFilename();

                // The file is deleted after any read attempt, whether it succeeded or not, so a
                // saved session is offered only once.
                if (File.Exists(shutdownFilename))
                {
                    try
                    {

                        // Load the recovered session id
                        using (var stream = File.OpenRead(shutdownFilename))
                        {
                            var doc = new XPathDocument(stream);

                            // Looks for the engine's own node under the panelShutdownData root
                            // that SaveShutdownFile writes.
                            var sessionData =
                                doc.CreateNavigator()
                                    .SelectSingleNode("/panelShutdownData/" + Titan.XmlNodeName);

                            if (sessionData != null)
                            {
                                usedRecovered = Titan.LoadCurrentSession(sessionData);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }

                    // Delete failures of type SystemException are ignored. Any other exception
                    // falls to the outer handler, which logs it.
                    try
                    {
                        File.Delete(shutdownFilename);
                    }
                    catch (SystemException)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }

            if (!usedRecovered)
            {
                Titan.SetCurrentSession(wcfSession.Id);
                Titan.PanelShutdownDataLoadFailed(true);
            }
        }

        /// <summary>
        /// Exports the language pack.
        /// </summary>
        protected virtual void ExportLanguagePack()
        {
            // Runs only when a command-line argument contains /exportLanguage:. Translation
            // verification is switched on first. The WPF language helper then finds and verifies
            // before the menu language library processes the export.
            if (Environment.GetCommandLineArgs().Any(a => a.Contains("/exportLanguage:")))
            {
                MenuLanguage.VerifyTranslation = true;

                var helper = new WpfLanguageHelper();
                helper.FindAndVerify();

                MenuSystem.LanguageLibrary.ProcessCommandLineExport();
            }
        }

        /// <summary>
        /// The session is saved only when Titan exists. Any failure is logged, so base.Stop always
        /// runs.
        /// </summary>
        public override void Stop()
        {
            try
            {
                if (Titan != null)
                {
                    SaveShutdownFile();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }

            base.Stop();
        }

        /// <summary>
        /// Overwrites any existing file with a single panelShutdownData root that holds whatever
        /// the engine saves for its current session. CloseOutput makes disposing the writer close
        /// the stream as well.
        /// </summary>
        private void SaveShutdownFile()
        {
            using (var stream = File.Create(GetShutdownFilename()))
            {
                var settings = new XmlWriterSettings
                                   {
                                       CloseOutput = true,
                                       OmitXmlDeclaration = false,
                                       ConformanceLevel = ConformanceLevel.Document,
                                       Indent = true
                                   };
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartElement("panelShutdownData");
                    Titan.SaveCurrentSession(writer);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Static, so saving and loading use the same path: panelShutdownData.xml in the user's
        /// local application data folder. CreateDirectory does nothing if the folder already
        /// exists.
        /// </summary>
        private static string GetShutdownFilename()
        {
            var dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "panelShutdownData.xml");
        }

        /// <summary>
        /// A WPF match takes precedence. Otherwise a usbScreen item goes to the USB manager and any
        /// other item to the GDI manager. Enabling adds a screen only if none exists for that group
        /// and index, so repeated enable calls add it once. Disabling removes it.
        /// </summary>
        protected override void SetScreenState(string group, int index, bool enable)
        {
            // Looks up the screen item by group and index among the decoder's WPF screens and its
            // other screens. An item that is not a ScreenPanelItem gives null through the as cast
            // and counts as not found.
            var screen = PanelController.WpfScreens.FirstOrDefault(s => s.Group == group && s.Index == index) as ScreenPanelItem;
            var gdiScreen = PanelController.Screens.FirstOrDefault(s => s.Group == group && s.Index == index) as ScreenPanelItem;

            if (screen != null)
            {
                if (enable)
                {
                    if (!wpfScreens.ScreenExists(group, index))
                        wpfScreens.AddScreen(screen.PanelId, screen.Group, screen.Index, screen.Caption, screen.Width, screen.Height, screen.FullScreen, screen.ExitOnClose);
                }
                else
                    wpfScreens.RemoveScreen(group, index);
            }
            else if (gdiScreen != null && gdiScreen.IsType("usbScreen"))
            {
                // A usbScreen item is a WPF screen drawn offscreen and sent to the panel's own
                // screen, so it goes to the WPF USB manager, which takes the controls that the WPF
                // screens know.
                if (wpfUsbScreens == null)
                {
                    // Created lazily for the first usbScreen item. Control factories from
                    // WpfScreenManager.ControlFactory whose keys
                    // WpfUsbScreenManager.ControlFactory lacks are added, so existing USB entries
                    // are kept. The menu system is set and ShowAll is called before any screen is
                    // added.
                    wpfUsbScreens = new WpfUsbScreenManager();
                    foreach (var factory in WpfScreenManager.ControlFactory.Where(f => !WpfUsbScreenManager.ControlFactory.ContainsKey(f.Key)))
                        wpfUsbScreens.AddControl(factory.Key, factory.Value);
                    wpfUsbScreens.MenuSystem = MenuSystem;
                    wpfUsbScreens.ShowAll();
                }

                if (enable)
                {
                    // Unlike the GDI path, the new USB screen receives the item's DPI scale factor
                    // and is shown straight after it is added.
                    if (!wpfUsbScreens.ScreenExists(group, index))
                        wpfUsbScreens.AddScreen(gdiScreen.PanelId, gdiScreen.PanelItemId, gdiScreen.Group, gdiScreen.Index, gdiScreen.Caption, gdiScreen.DpiScaleFactor).Show();
                }
                else
                    wpfUsbScreens.RemoveScreen(group, index);
            }
            else if (gdiScreen != null)
            {
                if (enable)
                {
                    if (!gdiScreens.ScreenExists(group, index))
                        gdiScreens.AddScreen(gdiScreen.PanelId, gdiScreen.PanelItemId, gdiScreen.Group, gdiScreen.Index, gdiScreen.Caption);
                }
                else
                    gdiScreens.RemoveScreen(group, index);
            }
        }

    }
}
