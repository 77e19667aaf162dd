/*
 * Turns input from console panel hardware (keys, faders, wheels, rollers, MIDI, DMX, audio and UPS
 * status) into static events and stimuli, and drives the panel outputs: LEDs, motorised faders,
 * screen brightness, contrast and lamp intensity, and MIDI out. LoadItemMappingXml fills
 * panelItemLibrary, which maps each hardware (panelId, itemId, type) to a class, group and index,
 * and every input handler and LED or fader action looks items up there. Key, MIDI, DMX and audio
 * callbacks are handed to InvokeQueues, while wheel and roller movement is handled on the callback
 * thread. Three self-rearming one-shot timers share work with those handlers: one animates LEDs,
 * one pulses wheel states, and one closes the window that starts each panel refresh. The expected
 * order is construction, then mapping load, then ConnectToAcw, with DisconnectAcw needed before
 * reconnecting and Dispose at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using System.Xml;
using System.Xml.Serialization;
using Weltezo.Acw.UsbExpert;
using Weltezo.Acw.UsbExpert.Contracts;
using Weltezo.Acw.UsbExpert.Dmx;
using Weltezo.Acw.UsbExpert.Midi;
using Weltezo.Acw.UsbExpert.Ups;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.Triggers;
using Weltezo.Shell;
using Weltezo.Titan.Controllers.Console.HardwareRenderers;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using Weltezo.Titan.Controllers.Console.Triggers;
using Weltezo.Titan.Controllers.Console.Ups;
using Weltezo.Acw.UsbExpert.Audio;
using Timer = System.Threading.Timer;

namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// The "Panel" provider name matches the Provider.RegisterProvider(this) call in
    /// RegisterInterfaces; members tagged MenuAction or MenuProperty below are reached through that
    /// provider rather than called directly.
    /// </summary>
    [MenuProvider("Panel")]
    public class PanelItemDecoder : Controller, IDisposable
    {
        /// <summary>
        /// All input events are static, so a subscriber hears every decoder instance and must use
        /// the sender to tell them apart. KeyDown fires only on a change to 1 from 0 or -1, and
        /// KeyUp only on a change from 1 to 0.
        /// </summary>
        public static event EventHandler<PanelItemEventArgs> KeyDown;
        public static event EventHandler<PanelItemEventArgs> KeyUp;
        /// <summary>
        /// ValueChanged carries fader moves (through the fader queue, scaled to 0..1) and roller
        /// moves (raw value); ValueInitialise fires instead of ValueChanged while a fader item is
        /// still uninitialised.
        /// </summary>
        public static event EventHandler<PanelItemEventArgs> ValueChanged;
        public static event EventHandler<PanelItemEventArgs> ValueInitialise;
        /// <summary>
        /// WheelStepped carries Value +1 or -1 per step reported by a WheelState, while WheelMoved
        /// carries the accelerated and raw increments of a continuous move.
        /// </summary>
        public static event EventHandler<PanelItemEventArgs> WheelStepped;
        public static event EventHandler<PanelItemEventArgs> WheelMoved;

        protected void RaiseWheelMoved(PanelItemEventArgs e)
        {
            if (WheelMoved != null)
                WheelMoved(this, e);
        }

        /// <summary>
        /// StimulusEvent is the common channel for MIDI commands, DMX channel changes and audio
        /// triggers; audio levels use the separate AudioLevelChanged event.
        /// </summary>
        public static event EventHandler<StimulusEventArgs> StimulusEvent;
        /// <summary>
        /// Raised once when PanelRefreshInProgress goes from true to false, that is when no panel
        /// item has been read for ResetDetectTimeWindow after a refresh.
        /// </summary>
        public static event EventHandler PanelRefreshComplete;

        /// <summary>
        /// Filled from the handles section of each loaded mapping document and keyed by each
        /// description's Id, so a later document replaces an earlier entry with the same Id.
        /// </summary>
        public Dictionary<string,HandleGroupDescription> HandleGroups { get; set; } = new Dictionary<string, HandleGroupDescription>();
        
        /// <summary>
        /// The single lookup table that every input handler, LED action and fader action consults;
        /// it is empty until a mapping document is loaded.
        /// </summary>
        protected PanelItemLibrary panelItemLibrary = new PanelItemLibrary();

        /// <summary>
        /// Each input source has its own queue, so a slow consumer of one source does not hold up
        /// the hardware callback of another; exceptions thrown inside a queued call are logged
        /// through OnInvokeUnhandledException.
        /// </summary>
        private InvokeQueue KeyPressBuffer = new InvokeQueue();

        private InvokeQueue MidiCommandBuffer = new InvokeQueue();

        private InvokeQueue DmxInputBuffer = new InvokeQueue();
        /// <summary>
        /// Audio triggers and audio levels share this one queue and both carry the arrival time
        /// taken before queueing.
        /// </summary>
        private InvokeQueue AudioInputBuffer = new InvokeQueue();
        
        // Panel level settings //
        // These properties, may not be registered as Properties on the Menu Provider will be hidden
        // however, they will all be exposed as action methods to manipulate the values.

        [MenuProperty("Screen.Contrast", false)]
        readonly MenuProperty<float> screenContrast = new MenuProperty<float>(0f);

        [MenuProperty("Screen.Brightness", false)]
        readonly MenuProperty<float> screenBrightness = new MenuProperty<float>(0f);

        [MenuProperty("Display1.Brightness", false)]
        readonly MenuProperty<float> display1Brightness = new MenuProperty<float>(0f);

        [MenuProperty("Display2.Brightness", false)]
        readonly MenuProperty<float> display2Brightness = new MenuProperty<float>(0f);

        [MenuProperty("Screen.LampIntensity", false)]
        readonly MenuProperty<float> lampIntensity = new MenuProperty<float>(0f);

        /// <summary>
        /// Reset to ContrastBrightness on every RefreshProperties call, so a Reset or a new
        /// instance always starts from that setting.
        /// </summary>
        [MenuProperty("Screen.SelectedSetting", false)]
        readonly MenuProperty<ScreenSettingStates> screenSelectedSetting = new MenuProperty<ScreenSettingStates>(ScreenSettingStates.ContrastBrightness);

        public enum ScreenSettingStates
        {
            ContrastBrightness,
            LampIntensity,
        }

        /// <summary>
        /// The public constructor always initialises; the protected one with false skips
        /// Initialise, leaving the timers, delegates and fader queue unset, which ConnectToAcw and
        /// the input handlers rely on.
        /// </summary>
        public PanelItemDecoder()
            : this(true)
        { }

        protected PanelItemDecoder(Boolean initialise)
        {
            if (initialise)
                Initialise();
        }

        /// <summary>
        /// Order matters here: the menu registration comes first so RefreshProperties can write
        /// menu properties; with no hub yet, RefreshProperties zeroes contrast, brightness and
        /// lamp; the timers and queue are created before any hardware can call in; and the static
        /// stimulus adaptors are pointed at this instance, so the most recently initialised decoder
        /// is the one they use.
        /// </summary>
        private void Initialise()
        {
            RegisterInterfaces();

            RefreshProperties();

            LedState.InitialiseLevels();

            // Both animation and pulse timers are one-shot (period Timeout.Infinite) and their
            // callbacks re-arm themselves in a finally block, so a slow tick can never overlap the
            // next one and a failing tick still schedules another.
            animateTimer = new Timer(animateTimer_Tick, null, 60, Timeout.Infinite);
            // Created disabled; only the PanelRefreshInProgress setter and PanelItemRead arm it,
            // each time for ResetDetectTimeWindow.
            RefreshTimer = new Timer(ResetTimerFired, null, Timeout.Infinite, Timeout.Infinite);
            StartPluseTimer();

            FaderProcessBuffer = new InvokeQueue();
            FaderProcessBuffer.Start();

            // The handlers are bound once and reused for every queued invocation instead of
            // creating a delegate per input message.
            SendValueChangedDelegate = new PanelItemEventArgsHandler(SendValueChanged);
            KeyPressDelegate = new ProcessKeyPressHandler(ProcessKeyPress);
            MidiCommandDelegate = new ProcessMidiCommandHandler(ProcessMidiCommand);
            DmxInputDelegate = new ProcessDmxInputHandler(ProcessDmxInput);
            AudioTriggerDelegate = new ProcessAudioTriggerHandler(ProcessAudioTrigger);
            AudioLevelDelegate = new ProcessAudioTriggerHandler(ProcessAudioLevel);
            AudioInputBuffer.UnhandledException += OnInvokeUnhandledException;
            DmxInputBuffer.UnhandledException += OnInvokeUnhandledException;
            MidiCommandBuffer.UnhandledException += OnInvokeUnhandledException;
            KeyPressBuffer.UnhandledException += OnInvokeUnhandledException;
            // These adaptor fields are static, so constructing a second decoder redirects MIDI and
            // DMX stimulus handling away from the first.
            MidiStimulusAdaptor.midiController = this;
            DmxStimulusAdaptor.dmxController = this;
        }

        /// <summary>
        /// Any exception escaping a queued key, MIDI, DMX or audio call lands here and is logged at
        /// Error level; the queue's caller never sees it.
        /// </summary>
        private void OnInvokeUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
        }

        /// <summary>
        /// The first HeartBeat runs WheelPulseTimeInterval milliseconds after this call, and
        /// HeartBeat then keeps rescheduling itself.
        /// </summary>
        protected void StartPluseTimer()
        {
            itemPulseTimer = new Timer(HeartBeat, null, WheelPulseTimeInterval, Timeout.Infinite);
             
        }

        private Timer animateTimer;
        private Timer itemPulseTimer;
        /// <summary>
        /// Milliseconds between successive HeartBeat passes over all wheel states.
        /// </summary>
        private const int WheelPulseTimeInterval = 50;

        ProcessKeyPressHandler KeyPressDelegate;
        ProcessMidiCommandHandler MidiCommandDelegate;
        ProcessDmxInputHandler DmxInputDelegate;

        /// <summary>
        /// These client fields stay null until ConnectToAcw. DisconnectAcw nulls the hub, panel,
        /// LED and screen clients but keeps the MIDI, UPS, DMX and audio instances, which the next
        /// ConnectToAcw reuses.
        /// </summary>
        private Panels acwPanel;
        private Leds acwLeds;
        private Hub acwPanelHub;
        private Weltezo.Acw.UsbExpert.Screens acwScreenPanel;
        private Weltezo.Acw.UsbExpert.Ups.Ups acwUpsPanel;
        private Weltezo.Acw.UsbExpert.Midi.Midi acwMidiPanel;
        /// <summary>
        /// Created on the first OpenDmxPortForRx call; the hub connect handler only re-arms it once
        /// it exists.
        /// </summary>
        private Timer dmxPortOpenTimer;

        /// <summary>
        /// Needs AcwPanel to be assigned first; DisconnectAcw removes exactly these four handlers,
        /// which keeps a later reconnect from subscribing them twice.
        /// </summary>
        protected void AcwSubscribe()
        {
            AcwPanel.OnKeyPress += OnKeyPress;
            AcwPanel.OnFaderMoved += OnFaderMoved;
            AcwPanel.OnWheelMoved += OnWheelMoved;
            AcwPanel.OnRollerMoved += OnRollerMoved;
        }

        protected void AcwMidiSubscribe()
        {
            AcwMidiPanel.NewMidiCommand += OnMidiCommand;
        }

        protected void AcwUpsSubscribe()
        {
            AcwUpsPanel.BatteryStatusChanged += OnUpsChanged;
        }

        protected void AcwDmxSubscribe()
        {
            AcwDmxPanel.NewDmxInput += OnDmxInput;
        }

        /// <summary>
        /// A refresh counts as finished once this many milliseconds pass with no panel item read.
        /// </summary>
        private const int ResetDetectTimeWindow = 1000; // Time window to wait before declaring panel is uninitialised.
        

        /// <summary>
        /// Registers this instance with the menu provider and declares the event name
        /// "Panel.LedPulseOnce" so scripts can refer to it.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterEvent("Panel.LedPulseOnce");
           
        }

        /// <summary>
        /// With a hub present the current screen values are only requested here; they arrive later
        /// through acwScreenPanel_OnNewProperties. Without a hub the cached values are zeroed
        /// instead.
        /// </summary>
        protected override void RefreshProperties()
        {
            ScreenSelectedSetting = ScreenSettingStates.ContrastBrightness;
            if (acwPanelHub != null)
            {
                RequestPanelProperties();
            }
            else
            {
                ScreenContrast = 0;
                ScreenBrightness = 0;
                LampIntensity = 0;
            }
        }

        /// <summary>
        /// These wrappers only read and write the MenuProperty values; they are written both by the
        /// increment actions' callers and by hardware property replies, and nothing here sends them
        /// to the hardware.
        /// </summary>
        public float ScreenContrast
        {
            get
            {
                return screenContrast.Value;
            }
            set
            {
                screenContrast.Value = value;
            }
        }

        public float ScreenBrightness
        {
            get
            {
                return screenBrightness.Value;
            }
            set
            {
                screenBrightness.Value = value;
            }
        }

        public float Display1Brightness
        {
            get
            {
                return display1Brightness.Value;
            }
            set
            {
                display1Brightness.Value = value;
            }
        }

        public float Display2Brightness
        {
            get
            {
                return display2Brightness.Value;
            }
            set
            {
                display2Brightness.Value = value;
            }
        }

        public float LampIntensity
        {
            get
            {
                return lampIntensity.Value;
            }
            set
            {
                lampIntensity.Value = value;
            }
        }

        public ScreenSettingStates ScreenSelectedSetting
        {
            get
            {
                return screenSelectedSetting.Value;
            }
            set
            {
                screenSelectedSetting.Value = value;
            }
        }

        /// <summary>
        /// Signature used to expose IsPanelConnectedWithRole as a menu action.
        /// </summary>
        public delegate Boolean IsPanelConnectedWithRoleHandler(String role);

        [MenuAction("IsPanelConnectedWithRole", typeof(IsPanelConnectedWithRoleHandler))]
        public Boolean IsPanelConnectedWithRole(String role)
        {
            // Enum.Parse throws ArgumentException when role names no PanelRoles member, and
            // accepts comma-separated names combined as flags.
            PanelRoles checkForRole = (PanelRoles)Enum.Parse(typeof(PanelRoles), role);
            if (acwPanelHub != null)
            {
                // Returns false both when no hub exists and when the hub returns a null list; an
                // empty list also gives false.
                List<PanelInformation> panels = acwPanelHub.GetPanelsByRole(checkForRole);
                if (panels != null)
                    return panels.Count() > 0;
            }
            return false;
        }

        /// <summary>
        /// True only when a hub exists and it returns a PanelInformation for panelId.
        /// </summary>
        public Boolean IsPanelConnectedWithId(Int32 panelId)
        {
            if (acwPanelHub != null)
            {
                PanelInformation panel = acwPanelHub.GetPanel(panelId);
                if (panel != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Index 0 adjusts contrast and 1 adjusts brightness, both on screen item 0; any other
        /// index does nothing.
        /// </summary>
        [MenuAction("Screen.IncrementScreenSetting", typeof(IndexLevelHandler))]
        public void IncrementScreenSetting(Int32 index, float value)
        {
            switch (index)
            {
                case 0:
                    IncrementScreenContrast(0, value);
                    break;
                case 1:
                    IncrementScreenBrightness(0, value);
                    break;
            }
        }

        /// <summary>
        /// The step starts from the cached ScreenContrast, not from the hardware, and is clamped to
        /// 0..1: 0.9 plus 0.25 gives 1.15 and is sent as 1. The cache itself only changes when the
        /// requested properties come back, so two calls before a reply both start from the same old
        /// value. Needs a connected hub and screen client.
        /// </summary>
        [MenuAction("Screen.IncrementScreenContrast", typeof(IndexLevelHandler) )]
        public void IncrementScreenContrast(int screenId, float value)
        {
            float level = ScreenContrast;
            level = level + value;
            level = Math.Min(Math.Max(level, 0), 1); // ensure it doesn't exceed 100%.
            List<PanelInformation> panels = acwPanelHub.GetPanelsByRole(PanelRoles.Screen);
            foreach (PanelInformation panel in panels)
            {
                // adjust contrast
                acwScreenPanel.Contrast(new PanelItemLevel(panel.PanelId, screenId, level));
                // request updated properties.
                acwScreenPanel.RequestProperties(new UsbPanelItem(panel.PanelId, screenId));
            }
        }

        /// <summary>
        /// Works per ContrastWatcher item of the class: each watcher's own Contrast is updated at
        /// once, so repeated calls accumulate, then sent and re-requested; items of the class that
        /// are not ContrastWatchers are skipped.
        /// </summary>
        [MenuAction("IncrementContrast")]
        public void IncrementContrast(String className, float value)
        {
            var items = panelItemLibrary.GetAllItemsInClass(className);
            foreach (var panelItem in items)
            {
                ContrastWatcher brightnessWatcher = panelItem as ContrastWatcher;
                if (brightnessWatcher != null)
                {
                    brightnessWatcher.Contrast = Math.Min(Math.Max(brightnessWatcher.Contrast + value, 0), 1); // ensure it doesn't exceed 100%.
                    acwScreenPanel.Contrast(new PanelItemLevel(panelItem.PanelId, panelItem.PanelItemId, brightnessWatcher.Contrast));
                    acwScreenPanel.RequestProperties(new UsbPanelItem(panelItem.PanelId, panelItem.PanelItemId));
                }
            }
        }

        /// <summary>
        /// Brightness counterpart of IncrementScreenContrast, starting from the cached
        /// ScreenBrightness and going to every Screen-role panel.
        /// </summary>
        [MenuAction("Screen.IncrementScreenBrightness", typeof(IndexLevelHandler))]
        public void IncrementScreenBrightness(int screenId, float value)
        {
            IncrementBrightness(screenId, PanelRoles.Screen, ScreenBrightness, value);
        }

        /// <summary>
        /// screenId 0 starts from Display1Brightness and any other id from Display2Brightness, then
        /// goes to every Display-role panel.
        /// </summary>
        [MenuAction("Display.IncrementBrightness", typeof(IndexLevelHandler))]
        public void DisplayIncrementBrightness(int screenId, float value)
        {
            IncrementBrightness(screenId, PanelRoles.Display, screenId == 0 ? Display1Brightness : Display2Brightness, value);
        }

        /// <summary>
        /// Moves the average brightness of all brightness watchers by value, by turning the
        /// absolute change into a fraction handed to each watcher's ApplyAverageMaster.
        /// </summary>
        [MenuAction("Screen.IncrementAverageBrightness")]
        public void IncrementAverageBrightness(float value)
        {

            var level = ScreenBrightness;

            // Target is the cached average plus the step, clamped: 0.5 plus 0.1 gives 0.6.
            var newLevel = Math.Min(Math.Max(level + value, 0), 1); // ensure it doesn't exceed 100%.

            // The query is lazy, so Any, Count and both loops each re-read the library; Cast
            // throws if a "brightness" item is not a BrightnessWatcher.
            var screens = panelItemLibrary.GetAllItems().Where(item => item.IsType("brightness")).Cast<BrightnessWatcher>();
            if (screens.Any())
            {
                // Positive LocalBrightness values are summed but the divisor counts every watcher:
                // 0.4 and 0.6 give 1.0 / 2 = 0.5, while 0.8 and 0 give 0.8 / 2 = 0.4.
                var currentLevel = screens.Where(item => item.LocalBrightness > 0).Sum(item => item.LocalBrightness) / screens.Count();

                // A decrease is scaled by the current level and an increase by the remaining
                // headroom. With current 0.5 and target 0.6 the delta 0.1 becomes 0.1 / 0.5 = 0.2;
                // with target 0.4 the delta -0.1 becomes -0.1 / 0.5 = -0.2. A zero delta is passed
                // on unchanged.
                var delta = newLevel - currentLevel;
                if (delta < 0)
                    delta = delta / currentLevel;
                else if (delta > 0)
                    delta = delta / (1 - currentLevel);

                // The logged "Delta" is the requested step and "Boost" is the scaled fraction
                // computed above.
                Trace.WriteLine(string.Format("Current Level = {0}, Target Level = {1}, Boost = {2}, Delta={3}", ScreenBrightness, newLevel, delta, value));
                
                foreach (BrightnessWatcher screen in screens)
                {
                    screen.ApplyAverageMaster(delta);
                    acwScreenPanel.Brightness(new PanelItemLevel(screen.PanelId, screen.PanelItemId, screen.Brightness));
                }
                
                // Refreshes the cached ScreenBrightness from the watchers' Brightness values after
                // the master has been applied.
                ComputeAverageBrightness();

                // Do as a separate loop, otherwise the TripleRGB control does not compute the levels properly.
                foreach (BrightnessWatcher screen in screens)
                { 
                    acwScreenPanel.RequestProperties(new UsbPanelItem(screen.PanelId, screen.PanelItemId));
                }
            }
        }

        /// <summary>
        /// Picks the old value by class name ("Display1", "Display2", otherwise the screen
        /// average), but the per-class IncrementBrightness it calls works from each watcher's own
        /// Brightness.
        /// </summary>
        [MenuAction("IncrementBrightness")]
        public void DisplayIncrementBrightness(String className, float value)
        {
            var level = ScreenBrightness;
            if (className == "Display1")
                level = Display1Brightness;
            if (className == "Display2")
                level = Display2Brightness;

            IncrementBrightness(className, level, value);
        }


        /// <summary>
        /// Same clamp-and-send pattern as IncrementScreenContrast, applied to the brightness of
        /// every panel with the given role at item screenId, followed by a properties request so
        /// the cache updates when the reply arrives.
        /// </summary>
        private void IncrementBrightness(int screenId, PanelRoles roles, float oldValue, float value)
        {
            var level = oldValue;
            level = level + value;
            level = Math.Min(Math.Max(level, 0), 1); // ensure it doesn't exceed 100%.

            List<PanelInformation> panels = acwPanelHub.GetPanelsByRole(roles);

            foreach (PanelInformation panel in panels)
            {
                // adjust brightness
                acwScreenPanel.Brightness(new PanelItemLevel(panel.PanelId, screenId, level));
                // request updated properties.
                acwScreenPanel.RequestProperties(new UsbPanelItem(panel.PanelId, screenId));
            }
        }

        /// <summary>
        /// Each BrightnessWatcher in the class gets its Brightness plus value, clamped to 0..1,
        /// stored as LocalBrightness; the watcher's Brightness is then sent and fresh properties
        /// requested. Items that are not BrightnessWatchers are skipped.
        /// </summary>
        private void IncrementBrightness(String className, float oldValue, float value)
        {
            var items = panelItemLibrary.GetAllItemsInClass(className);
            foreach (var panelItem in items)
            {
                BrightnessWatcher brightnessWatcher = panelItem as BrightnessWatcher;
                if (brightnessWatcher != null)
                {
                    brightnessWatcher.LocalBrightness = Math.Min(Math.Max(brightnessWatcher.Brightness + value, 0), 1); // ensure it doesn't exceed 100%.
                    acwScreenPanel.Brightness(new PanelItemLevel(panelItem.PanelId, panelItem.PanelItemId, brightnessWatcher.Brightness));
                    acwScreenPanel.RequestProperties(new UsbPanelItem(panelItem.PanelId, panelItem.PanelItemId));
                }
            }
        }

        /// <summary>
        /// Average of positive Brightness values over all brightness watchers, zeros still counting
        /// in the divisor: 0.8, 0.4 and 0 give 1.2 / 3 = 0.4. With no brightness watchers,
        /// ScreenBrightness keeps its previous value.
        /// </summary>
        private void ComputeAverageBrightness()
        {
            float level = 0;
            var screens = panelItemLibrary.GetAllItems().Where(item => item.IsType("brightness")).Cast<BrightnessWatcher>();
            if (screens.Any())
            {
                level = screens.Where(item => item.Brightness > 0).Sum(item => item.Brightness) / screens.Count();
                ScreenBrightness = Math.Min(Math.Max(level, 0), 1);
            }
        }


        /// <summary>
        /// Exposes lamp adjustment to menus; lampId picks the lamp item on each ScreenLamp panel.
        /// </summary>
        [MenuAction("Screen.IncrementLampSetting", typeof(IndexLevelHandler))]
        public void IncrementLampSetting(Int32 lampId, float value)
        {
            IncrementLampIntensity(lampId, value);
        }

        /// <summary>
        /// Starts from the cached LampIntensity, clamps to 0..1 and sends the same level to item
        /// lampId of every ScreenLamp-role panel, then asks for fresh properties.
        /// </summary>
        private void IncrementLampIntensity(Int32 lampId, float value)
        {
            float level = LampIntensity;
            level = level + value;
            level = Math.Min(Math.Max(level, 0), 1); // ensure it doesn't exceed 100%.
            List<PanelInformation> panels = acwPanelHub.GetPanelsByRole(PanelRoles.ScreenLamp);
            foreach( PanelInformation panel in panels )
            {
                acwScreenPanel.LampIntensity(new PanelItemLevel(panel.PanelId, lampId, level));
                acwScreenPanel.RequestProperties(new UsbPanelItem(panel.PanelId, lampId));
            }
        }




        /// <summary>
        /// One WheelState per wheel, keyed by the wheel's global item id. The dictionary itself is
        /// the lock object shared by ProcessWheelMoved, which adds states, and HeartBeat, which
        /// snapshots them.
        /// </summary>
        Dictionary<Int32, WheelState> wheelStates = new Dictionary<Int32, WheelState>();

        /// <summary>
        /// Template settings copied into each WheelState when it is first created.
        /// </summary>
        WheelState wheelSettings = new WheelState();

        /// <summary>
        /// Pulse runs on a snapshot taken under the lock, so a wheel moving during a pulse can
        /// still add its state without waiting, and a failing Pulse is logged without stopping
        /// later ticks.
        /// </summary>
        private void HeartBeat(object empty)
        {
            try
            {
                List<WheelState> tickStates;
                lock (wheelStates)
                {
                    tickStates = new List<WheelState>(WheelStates.Values);
                }
                foreach (WheelState state in tickStates)
                {
                    state.Pulse();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            finally
            {
                itemPulseTimer.Change(WheelPulseTimeInterval, Timeout.Infinite);
            }
        }

        protected Panels AcwPanel
        {
            get { return acwPanel; }
            set
            {
                acwPanel = value;
                
            }
        }

        private Leds AcwLeds
        {
            get { return acwLeds; }
            set { acwLeds = value; }
        }

        /// <summary>
        /// Moves the connect and disconnect handlers from the old hub to the new one; assigning the
        /// same instance does nothing, so handlers are never attached twice, and assigning null
        /// detaches them.
        /// </summary>
        private Hub AcwPanelHub
        {
            get { return acwPanelHub; }
            set
            {
                if (acwPanelHub != value)
                {
                    if (acwPanelHub != null)
                    {
                        acwPanelHub.OnPanelConnected -= acwPanelHub_OnPanelConnected;
                        acwPanelHub.OnPanelDisconnected -= acwPanelHub_OnPanelDisconnected;
                    }
                    acwPanelHub = value;
                    if (acwPanelHub != null)
                    {
                        acwPanelHub.OnPanelConnected += acwPanelHub_OnPanelConnected;
                        acwPanelHub.OnPanelDisconnected += acwPanelHub_OnPanelDisconnected;
                    }
                }
            }
        }
        /// <summary>
        /// Same handler hand-over as AcwPanelHub, for the screen properties reply event.
        /// </summary>
        private Weltezo.Acw.UsbExpert.Screens AcwScreenPanel
        {
            get { return acwScreenPanel; }
            set
            {
                if( acwScreenPanel != value)
                {
                    if( acwScreenPanel != null )
                    {
                        acwScreenPanel.OnNewProperties -= acwScreenPanel_OnNewProperties;
                    }
                    acwScreenPanel = value;
                    if( acwScreenPanel != null )
                    {
                        acwScreenPanel.OnNewProperties += acwScreenPanel_OnNewProperties;
                    }
                }
            }
        }

        public Weltezo.Acw.UsbExpert.Ups.Ups AcwUpsPanel
        {
            get { return acwUpsPanel; }
            set { acwUpsPanel = value; }
        }

        public Weltezo.Acw.UsbExpert.Midi.Midi AcwMidiPanel
        {
            get { return acwMidiPanel; }
            set { acwMidiPanel = value; }
        }

        /// <summary>
        /// Unlike the hub and screen properties, this setter attaches nothing; AcwDmxSubscribe adds
        /// the input handler.
        /// </summary>
        public Weltezo.Acw.UsbExpert.Dmx.Dmx AcwDmxPanel { get; set; }

        /// <summary>
        /// Raised from the hub connect handler after level streaming has been started on a newly
        /// connected Audio-role panel.
        /// </summary>
        public event EventHandler AudioPanelConnected;

        public Weltezo.Acw.UsbExpert.Audio.Audio AcwAudioPanel { get; set; }        

        /// <summary>
        /// Returns the live dictionary; code enumerating it alongside the pulse timer should lock
        /// on it as HeartBeat does.
        /// </summary>
        public Dictionary<int, WheelState> WheelStates
        {
            get { return wheelStates; }
        }

        public WheelState WheelSettings
        {
            get { return wheelSettings; }
        }

        /// <summary>
        /// Set only at the very end of ConnectToAcw, so an exception from any Connect call leaves
        /// it false.
        /// </summary>
        public bool AcwConnected
        {
            get;
            protected set;
        }

        /// <summary>
        /// Each client is disconnected before its handlers are removed. The hub goes through its
        /// property so its own handlers are detached too. With nothing connected every check is
        /// skipped and only AcwConnected is cleared.
        /// </summary>
        public void DisconnectAcw()
        {
            if( acwPanelHub != null)
            {
                acwPanelHub.Disconnect();
                AcwPanelHub = null;
            }

            if(acwPanel != null )
            {
                acwPanel.Disconnect();
                acwPanel.OnKeyPress -= OnKeyPress;
                acwPanel.OnFaderMoved -= OnFaderMoved;
                acwPanel.OnWheelMoved -= OnWheelMoved;
                acwPanel.OnRollerMoved -= OnRollerMoved;
                acwPanel = null;
            }
            if (acwLeds != null)
            {
                acwLeds.Disconnect();
                acwLeds = null;
            }
            if (acwMidiPanel != null)
            {
                acwMidiPanel.Disconnect();
                AcwMidiPanel.NewMidiCommand -= OnMidiCommand;
            }
            if (AcwAudioPanel != null)
            {
                AcwAudioPanel.Disconnect();
                AcwAudioPanel.NewAudioLevel -= OnNewAudioLevel;
                AcwAudioPanel.NewAudioTrigger -= AcwAudioPanel_NewAudioTrigger;
            }
            if (AcwDmxPanel != null)
            {
                AcwDmxPanel.Disconnect();
                AcwDmxPanel.NewDmxInput -= OnDmxInput;
            }
            if( AcwScreenPanel != null)
            {
                AcwScreenPanel.Disconnect();
                AcwScreenPanel = null;
            }
            if( AcwUpsPanel != null)
            {
                AcwUpsPanel.Disconnect();
                AcwUpsPanel.BatteryStatusChanged -= OnUpsChanged;
            }

            AcwConnected = false;
        }
        
        /// <summary>
        /// Throws InvalidOperationException while AcwConnected is true. The hub is created and
        /// connected last because its connect handler uses the screen and audio clients, which must
        /// already be set. After all clients are up, watcher connection states are synced, screen
        /// properties requested, every panel refreshed and the LED animation restarted.
        /// </summary>
        public void ConnectToAcw()
        {
            if (AcwConnected)
                throw new InvalidOperationException($"You are already connected to ACW. You must call DisconnectAcw() before attempted to call ConnectToAcw() again!");
            if (acwMidiPanel == null)
                AcwMidiPanel = new Weltezo.Acw.UsbExpert.Midi.Midi();
            AcwMidiSubscribe();
            AcwMidiPanel.Connect();
            if (AcwUpsPanel == null)
                AcwUpsPanel = new Weltezo.Acw.UsbExpert.Ups.Ups();
            AcwUpsSubscribe();
            AcwUpsPanel.Connect();
            if (AcwDmxPanel == null)
                AcwDmxPanel = new Weltezo.Acw.UsbExpert.Dmx.Dmx();
            AcwDmxSubscribe();
            AcwDmxPanel.Connect();
            if (acwPanel == null)
                AcwPanel = new Panels();
            AcwSubscribe();
            AcwPanel.Connect();
            if (acwLeds == null)
                AcwLeds = new Leds();
            AcwLeds.Connect();
            if (AcwScreenPanel == null)
            {
                AcwScreenPanel = new Weltezo.Acw.UsbExpert.Screens();
            }
            AcwScreenPanel.Connect();
            if( AcwAudioPanel == null)
                AcwAudioPanel = new Weltezo.Acw.UsbExpert.Audio.Audio();
            AcwAudioPanel.NewAudioLevel += OnNewAudioLevel;
            AcwAudioPanel.NewAudioTrigger += AcwAudioPanel_NewAudioTrigger;
            // Other exception types from Connect propagate, leaving AcwConnected false; after a
            // suppressed failure the audio handlers stay attached to the disconnected client.
            try
            {
                AcwAudioPanel.Connect();
            }
            catch (EndpointNotFoundException)
            {
                //Suppress the error. This will occur on PCs that do not have an ACW Audio Panel
                AcwAudioPanel.Disconnect();
            }
            if( AcwPanelHub == null )
                AcwPanelHub = new Hub();
            AcwPanelHub.Connect();

            // Runs before RefreshPanelState so watcher Connected flags match the hub's panel list
            // when the refresh starts.
            UpdateWatchPanelInformation();
            // Request the panel properties, Brightness/Contrast/LampIntensity
            RequestPanelProperties();

            // Marks every mapped item uninitialised, opens the refresh window and asks each panel
            // in use to resend its state.
            RefreshPanelState();

            // Resets the animation timer's due time so the first LED frame goes out 60 ms after
            // connecting.
            animateTimer.Change(60, Timeout.Infinite);
            AcwConnected = true;
        }

        /// <summary>
        /// Does nothing unless the hub exists and reports Connected; otherwise it sends a request
        /// to item 0 of each panel returned for the combined Screen and ScreenLamp flags.
        /// </summary>
        protected void RequestPanelProperties()
        {
            if (acwPanelHub != null)
            {
                if (acwPanelHub.Connected)
                {
                    List<PanelInformation> panels = acwPanelHub.GetPanelsByRole(PanelRoles.Screen | PanelRoles.ScreenLamp);
                    if (panels != null)
                    {
                        foreach (PanelInformation panel in panels)
                        {
                            acwScreenPanel.RequestProperties(new UsbPanelItem(panel.PanelId, 0));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Each reported screen updates either its mapped brightness and contrast watchers or, when
        /// none is mapped for that panel and item, the panel-wide cached values.
        /// </summary>
        private void acwScreenPanel_OnNewProperties(List<ScreenProperties> screens)
        {
            try
            {
                
                foreach( ScreenProperties screen in screens)
                {
                    // Lamp intensity is taken only from items 0 and 1 of a ScreenLamp panel.
                    if( (screen.Roles & PanelRoles.ScreenLamp) == PanelRoles.ScreenLamp)
                    {
                        if (screen.ItemId <= 1 ) // dont set if not in range
                            LampIntensity = (float)screen.LampIntensity;

                    }

                    BrightnessWatcher brightnessItem = panelItemLibrary.LookupItem(screen.PanelId, screen.ItemId, "brightness") as BrightnessWatcher;
                    ContrastWatcher contrastItem = panelItemLibrary.LookupItem(screen.PanelId, screen.ItemId, "contrast") as ContrastWatcher;
                    // A mapped watcher takes precedence: the panel-wide Screen and Display values
                    // are not touched for that screen.
                    if (brightnessItem != null || contrastItem != null)
                     {
                        if (contrastItem != null)
                            contrastItem.Contrast = (float)screen.Contrast;
                        if (brightnessItem != null)
                            brightnessItem.Brightness = (float)screen.Brightness;
                    }
                    else 
                    { 
                        if ((screen.Roles & PanelRoles.Screen) == PanelRoles.Screen)
                        {
                            ScreenContrast = (float)screen.Contrast;
                            ScreenBrightness = (float)screen.Brightness;                           
                        }
                        if ((screen.Roles & PanelRoles.Display) == PanelRoles.Display)
                        {
                            // Index 0 feeds Display1Brightness and index 1 Display2Brightness.
                            switch(screen.Index)
                            {
                                case 0:
                                    Display1Brightness = (float)screen.Brightness;
                                    break;
                                case 1:
                                    Display2Brightness = (float)screen.Brightness;
                                    break;
                                default:
                                    // This continue applies to the enclosing foreach, moving
                                    // straight on to the next screen.
                                    continue;
                            }
                        }
                    }
                }

                // When brightness watchers exist this overwrites any ScreenBrightness just set
                // from a Screen-role reply with the watcher average.
                ComputeAverageBrightness();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Handles one newly connected panel according to its roles, then refreshes only that
        /// panel's items.
        /// </summary>
        private void acwPanelHub_OnPanelConnected(PanelInformation panelInfo)
        {
            try
            {
                if( (panelInfo.Roles & PanelRoles.ScreenLamp) > 0)
                {
                    acwScreenPanel.RequestProperties(new UsbPanelItem(panelInfo.PanelId, 0));
                }
                if ((panelInfo.Roles & PanelRoles.Audio) > 0)
                {
                    // Level streaming starts at AudioSampleRate before AudioPanelConnected is
                    // raised, so subscribers see a panel that is already streaming.
                    AcwAudioPanel.StartLevels(panelInfo.PanelId, AudioSampleRate);
                    if (AudioPanelConnected != null)
                        AudioPanelConnected(this, EventArgs.Empty);
                }

                RefreshPanelState(panelInfo.PanelId);
                UpdateWatchPanelInformation();
                // The keep-alive timers exist only after a port was opened; a new MIDI or DMX
                // panel gets a single keep-alive run two seconds later, since a zero period makes
                // Change fire once.
                if (midiPortOpenTimer != null)
                {
                    if (panelInfo.Roles.HasFlag(PanelRoles.Midi))
                    {
                        midiPortOpenTimer.Change(TimeSpan.FromSeconds(2), TimeSpan.Zero);
                    }
                }
                if (dmxPortOpenTimer != null)
                {
                    if (panelInfo.Roles.HasFlag(PanelRoles.Dmx))
                    {
                        dmxPortOpenTimer.Change(TimeSpan.FromSeconds(2), TimeSpan.Zero);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// A panel leaving only changes watcher Connected flags; its items keep their last state.
        /// </summary>
        private void acwPanelHub_OnPanelDisconnected(PanelInformation value)
        {
            try
            {
                UpdateWatchPanelInformation();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Panels are indexed by PanelId, so a repeated id collapses into one entry; each watcher
        /// is then marked connected exactly when its PanelId is in that set. Without a hub nothing
        /// changes.
        /// </summary>
        private void UpdateWatchPanelInformation()
        {
            if (acwPanelHub != null)
            {
                Dictionary<Int32, PanelInformation> connectedPanels = new Dictionary<int, PanelInformation>();
                foreach (PanelInformation panelInformation in acwPanelHub.GetPanels())
                {
                    connectedPanels[panelInformation.PanelId] = panelInformation;
                }
                foreach (PanelWatcher panelWatch in panelItemLibrary.WatchPanels)
                {
                    panelWatch.Connected = connectedPanels.ContainsKey(panelWatch.PanelId);
                }
            }
        }
        /// <summary>
        /// Every entry of WatchPanels is cast to PanelWatcher.
        /// </summary>
        public void RefreshWatchPanelMenuState()
        {
            foreach (PanelItem panelItem in panelItemLibrary.WatchPanels)
                ((PanelWatcher)panelItem).Refresh();
        }

        /// <summary>
        /// Checks only that the panel and hub clients exist; it does not consult AcwConnected or
        /// the hub's Connected flag.
        /// </summary>
        public Boolean IsConnected()
        {
            if (acwPanel == null)
            {
                return(false);
            }
            if (acwPanelHub == null)
                return (false);
            return true;
        }

        /// <summary>
        /// A wheel's push action becomes a key press on the "wheel" item type (down gives 1, up
        /// gives 0) and skips both the key queue and verification; any other action is a rotation.
        /// Runs on the hardware callback thread.
        /// </summary>
        protected void OnWheelMoved(List<WheelValue> values)
        {
            try
            {
                foreach (WheelValue value in values)
                {
                    if (value.Action == UsbPanelItem.Actions.KeyActionDown || value.Action == UsbPanelItem.Actions.KeyActionUp)
                    {
                        ProcessKeyPressUnverified(new KeyValue(value.PanelId, value.ItemId, (value.Action == UsbPanelItem.Actions.KeyActionDown) ? 1 : 0), "wheel", DateTime.UtcNow);
                    }
                    else
                    {
                        ProcessWheelMoved(value);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Creates a WheelState the first time a wheel moves, even if no mapped item matches it;
        /// events from an unmapped wheel later find no item and are dropped. ProcessCounts runs
        /// outside the lock so a slow step handler does not block HeartBeat.
        /// </summary>
        private void ProcessWheelMoved(WheelValue value)
        {
            try
            {
                PanelItemRead();
                int id = PanelItem.GlobalItemIdentifier(value.PanelId, value.ItemId, PanelItem.ItemNameToId("wheel"));
                WheelState state;
                lock (wheelStates)
                {
                    if (!WheelStates.TryGetValue(id, out state))
                    {
                        state = new WheelState(WheelSettings);
                        state.GlobalId = id;
                        state.StepNext += state_StepNext;
                        state.StepPrevious += state_StepPrevious;
                        state.Moved += state_Moved;
                        WheelStates.Add(id, state);
                    }
                }
                state.ProcessCounts(value.Value, value.TimeStamp.TotalSeconds);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// The library lookup by global id returns null for an unmapped wheel, in which case
        /// nothing is raised.
        /// </summary>
        private void state_Moved(object sender, WheelStateMovedArgs e)
        {
            if (sender is WheelState)
            {
                WheelState state = (WheelState)sender;
                PanelItemEventArgs args = GetPanelItemEventArgs(state.GlobalId);
                if (args != null)
                {
                    args.Value = e.AcceleratedIncrement;
                    args.RawValue = e.RawIncrement;
                    args.TimeDelta = e.TimeDelta;
                    RaiseWheelMoved(args);
                }
            }
        }

        /// <summary>
        /// Sends Value -1, and copies TimeDelta only when the event arguments are OnStepArgs.
        /// </summary>
        private void state_StepPrevious(object sender, EventArgs e)
        {
            if (sender is WheelState)
            {
                WheelState state = (WheelState)sender;
                PanelItemEventArgs args = GetPanelItemEventArgs(state.GlobalId);
                if (args != null)
                {
                    args.Value = -1;
                    OnStepArgs osA = e as OnStepArgs;
                    if (osA != null)
                    {
                        args.TimeDelta = osA.TimeDelta;
                    }

                    if (WheelStepped != null)
                        WheelStepped(sender, args);
                }
            }
        }

        /// <summary>
        /// Mirrors state_StepPrevious with Value +1, but the time delta is only copied when
        /// WheelStepped has subscribers.
        /// </summary>
        private void state_StepNext(object sender, EventArgs e)
        {
            if (sender is WheelState)
            {
                WheelState state = (WheelState)sender;
                PanelItemEventArgs args = GetPanelItemEventArgs(state.GlobalId);
                if (args != null)
                {
                    args.Value = 1;
                    if (WheelStepped != null)
                    {
                        OnStepArgs osA = e as OnStepArgs;
                        if (osA != null)
                        {
                            args.TimeDelta = osA.TimeDelta;
                        }


                    WheelStepped(sender, args);
                    }
                }
            }
        }
        private void state_Step(object sender, EventArgs e)
        {
            if (sender is WheelState)
            {
                WheelState state = (WheelState)sender;
                PanelItemEventArgs args = GetPanelItemEventArgs(state.GlobalId);
                if (args != null && WheelStepped != null)
                    WheelStepped(sender, args);
            }
        }

        private PanelItemEventArgs GetPanelItemEventArgs(int panelId, int itemId, string itemTypeName)
        {
            return GetPanelItemEventArgs(panelItemLibrary.LookupItem(panelId, itemId, itemTypeName));
        }

        protected PanelItemEventArgs GetPanelItemEventArgs(int globalId)
        {
            return GetPanelItemEventArgs(panelItemLibrary.LookupItem(globalId));
        }

        /// <summary>
        /// Returns null for a null item. Fader items whose group does not already start with
        /// "FaderMove.Fader." get that prefix on ItemName: class "Master" becomes
        /// "FaderMove.Fader.Master". Every other item uses its ClassName unchanged.
        /// </summary>
        private static PanelItemEventArgs GetPanelItemEventArgs(PanelItem item)
        {
            if (item == null)
                return null;
            String itemName = string.Empty;
            if (item.IsType("fader") && !item.Group.StartsWith("FaderMove.Fader."))
            {
                itemName = "FaderMove.Fader.";
            }
            return new PanelItemEventArgs
            {
                ItemName = itemName + item.ClassName,
                Index = item.Index,
                Group = item.Group,
                LevelScaleFactor = item.LevelScaleFactor,
                GlobalId = item.GlobalId
            };
        }

        /// <summary>
        /// Touch or press actions on a fader become key presses on the "fader" item type; any other
        /// action is a level reading. Runs on the hardware callback thread.
        /// </summary>
        private void OnFaderMoved(List<FaderValue> values)
        {
            try
            {
                foreach (FaderValue value in values)
                {
                    if (value.Action == UsbPanelItem.Actions.KeyActionDown || value.Action == UsbPanelItem.Actions.KeyActionUp)
                    {
                        ProcessKeyPressUnverified(new KeyValue(value.PanelId, value.ItemId, (value.Action == UsbPanelItem.Actions.KeyActionDown) ? 1 : 0), "fader", DateTime.UtcNow);
                    }
                    else
                    {
                        ProcessFaderMoved(value);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Three cases depend on whether the fader was already initialised and on the reading's
        /// action: normal moves are queued as ValueChanged, first readings raise ValueInitialise,
        /// and slow or uninitialised readings on an initialised fader only update the stored raw
        /// level.
        /// </summary>
        private void ProcessFaderMoved(FaderValue value)
        {
            try
            {
                PanelItemRead();
                var faderItem = panelItemLibrary.LookupItem(value.PanelId, value.ItemId, "fader");
                if (faderItem != null)
                {
                    // Captured before the State write below, so any side effect of that write
                    // cannot change which branch runs.
                    bool alreadyInited = faderItem.IsInitialised;
                    faderItem.State = faderItem.State;
                    if (alreadyInited && (value.Action != UsbPanelItem.Actions.SlowReading) && (value.Action != UsbPanelItem.Actions.Unitialised))
                    {
                        PanelItemEventArgs args = GetPanelItemEventArgs(faderItem);
                        // Raw readings run 0..255, so 255 gives 1 and 128 gives about 0.502.
                        args.Value = ((float)value.Value) / 255f;
                        // Shift binds tighter than OR: the fader's global id is combined with the
                        // move's start time in milliseconds shifted left 20 bits, so a start of
                        // 0.001 s adds 1048576. Larger times lose their high bits in the shift,
                        // and ids of 2^20 or more overlap the time bits. The result is the key
                        // handed to UniqueInvoke.
                        int ident = faderItem.GlobalId | (int)(value.StartTimeStamp.TotalSeconds * 1000) << 20;
                        FaderProcessBuffer.UniqueInvoke(ident, SendValueChangedDelegate, args);
                    }
                    else if (alreadyInited == false)
                    {

                        // While uninitialised, any reading stores the raw level and raises
                        // ValueInitialise; only an Unitialised action also clears the
                        // uninitialised flag.
                        PanelItemEventArgs args = GetPanelItemEventArgs(faderItem);

                        faderItem.FaderState.RawFaderLevel = value.Value;

                        args.OldValue = faderItem.FaderState.LastLevel;
                        args.Value = faderItem.FaderState.ScaledLevel;

                        if (ValueInitialise != null)
                            ValueInitialise(this, args);

                        if (value.Action == UsbPanelItem.Actions.Unitialised)
                        {
                            faderItem.ClearUninitialised();
                        }
                    }
                    else
                    {
                        faderItem.FaderState.RawFaderLevel = value.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        PanelItemEventArgsHandler SendValueChangedDelegate { get; set; }

        InvokeQueue FaderProcessBuffer { get; set; }

        /// <summary>
        /// Runs on the fader queue: OldValue is the last level this queue delivered, which is then
        /// replaced, so consecutive events chain old to new.
        /// </summary>
        private void SendValueChanged(PanelItemEventArgs args)
        {
            var faderItem = panelItemLibrary.LookupItem(args.GlobalId);
            args.OldValue = faderItem.FaderState.ScaledLevel;
            faderItem.FaderState.ScaledLevel = args.Value;
            if (ValueChanged != null)
                ValueChanged(this, args);
        }

        /// <summary>
        /// Roller values are passed through unscaled, and rollers with no mapped item are ignored.
        /// </summary>
        private void OnRollerMoved(List<RollerValue> values)
        {
            try
            {
                foreach (RollerValue value in values)
                {
                    ProcessRollerMoved(value);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void ProcessRollerMoved(RollerValue value)
        {
            try
            {
                PanelItemRead();
                PanelItemEventArgs args = GetPanelItemEventArgs(value.PanelId, value.ItemId, "roller");
                if (args != null)
                {
                    args.Value = value.Value;
                    if (ValueChanged != null)
                    {
                        ValueChanged(this, args);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public event EventHandler<UpsStatusChangedEventArgs> UpsStatusChanged;
        /// <summary>
        /// Copies battery status and time remaining into the event arguments; the args are built
        /// even when nobody is subscribed.
        /// </summary>
        private void RaiseUpsStatusChanged(UpsBatteryInformation status)
        {
            UpsStatusChangedEventArgs eventArgs = new UpsStatusChangedEventArgs();
            eventArgs.Status = status.BatteryStatus;
            eventArgs.UpsTimeRemaining = status.BatteryTime;
            if (UpsStatusChanged != null)
            {
                UpsStatusChanged(this, eventArgs);
            }
        }

        private void OnUpsChanged(UpsBatteryInformation value)
        {
            try
            {
                RaiseUpsStatusChanged(value);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// The timestamp is taken at arrival, before queueing, so MidiEvent.TimeStamp reflects
        /// receipt rather than processing time.
        /// </summary>
        private void OnMidiCommand(MidiCommand value)
        {
            try
            {
                MidiCommandBuffer.Invoke(MidiCommandDelegate, value,DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void ProcessMidiCommand(MidiCommand value, DateTime timeStamp)
        {
            try
            {
                MidiEvent midiEvent = new MidiEvent()
                {
                    Command = value,
                    TimeStamp = timeStamp
                };
                StimulusRecieved(midiEvent);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Keys are parsed by DmxStimulusAdaptor.ReadKey into port pairs; several keys naming the
        /// same port collapse through Distinct. The keep-alive interval is one minute.
        /// </summary>
        HashSet<string> openDmxPorts = new HashSet<string>();
        TimeSpan dmxKeepAliveTimeout = new TimeSpan(0, 1, 00);
        /// <summary>
        /// Creates the keep-alive timer on first use and runs it immediately; the timer then
        /// re-arms itself every minute for as long as any key is open.
        /// </summary>
        [MenuAction("OpenDmxPortForRx")]
        public void OpenDmxPortForRx(string key)
        {
            openDmxPorts.Add(key);
            if (dmxPortOpenTimer == null)
            {
                dmxPortOpenTimer = new Timer(DmxPortKeepAlive);
            }
            dmxPortOpenTimer.Change(0, Timeout.Infinite);
        }

        /// <summary>
        /// Removing the last key stops re-arming after the next keep-alive run; the timer object
        /// itself is kept.
        /// </summary>
        [MenuAction("CloseDmxPortForRx")]
        public void CloseDmxPortForRx(string key)
        {
            lock (openDmxPorts)
            {
                openDmxPorts.Remove(key);
            }
        }

        /// <summary>
        /// Sends SetPortStateTx for each distinct open port, then in the finally block schedules
        /// one more run after dmxKeepAliveTimeout while any key remains; a zero period keeps each
        /// scheduling one-shot.
        /// </summary>
        public void DmxPortKeepAlive(object state)
        {
            try
            {
                if (acwMidiPanel != null)
                {
                    lock (openDmxPorts)
                    {
                        var ports = openDmxPorts.Select(item => DmxStimulusAdaptor.ReadKey(item)).Distinct();
                        foreach (var port in ports)
                        {
                            AcwDmxPanel.SetPortStateTx(port.Item1, port.Item2, 0, 0, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            finally
            {
                lock (openDmxPorts)
                {
                    if (dmxPortOpenTimer != null && openDmxPorts.Any())
                    {
                        dmxPortOpenTimer.Change(dmxKeepAliveTimeout, TimeSpan.Zero);
                    }
                }
            }
        }

        /// <summary>
        /// Last byte seen per packed channel address, so only channels whose value changes produce
        /// a stimulus.
        /// </summary>
        Dictionary<int, byte> DmxHistory = new Dictionary<int, byte>(2048);
        private void OnDmxInput(DmxData value)
        {
            try
            {
                // Blocks starting at a non-zero address always pass; a block starting at address 0
                // passes only when its first byte is 0, and short-circuiting means Data[0] is read
                // only in that case.
                if (value.StartAddress != 0 || value.Data[0] == 0)
                {
                    DmxInputBuffer.Invoke(DmxInputDelegate, value, DateTime.UtcNow);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }

        }

        /// <summary>
        /// Each byte becomes one channel, packed as address in the low bits, PanelId from bit 9 and
        /// the low 7 bits of ItemId from bit 25. StartAddress 1 on panel 3, item 1 gives 0 | 1536 |
        /// 33554432 = 33555968.
        /// </summary>
        private void ProcessDmxInput(DmxData values, DateTime timeStamp)
        {
            try
            {
                int startAddress = values.StartAddress - 1;
                foreach (byte value in values.Data)
                {
                    int fullAddress = startAddress | (values.PanelId << 9) | ((values.ItemId & 127) << 25);
                    // Negative addresses are skipped: a block starting at 0 makes the first
                    // address -1, whose packed value is -1, and an ItemId of 64 or more sets bit
                    // 31.
                    if (fullAddress >= 0)
                    {
                        byte last;
                        if (!DmxHistory.TryGetValue(fullAddress, out last) || last != value)
                        {
                            DmxHistory[fullAddress] = value;
                            // The event carries the 0-based channel address and the raw ItemId,
                            // not the packed key.
                            DmxChangeEvent dmxEvent = new DmxChangeEvent()
                            {
                                Address = new Weltezo.Acw.DmxAssignment(startAddress),
                                RawLevel = value,
                                PanelId = values.PanelId,
                                PortIndex = values.ItemId,
                                TimeStamp = timeStamp
                            };
                            StimulusRecieved(dmxEvent);
                        }
                    }
                    ++startAddress;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public class DmxPortInfo
        {
            public PanelInformation PanelInfo { get; set; }

            public int PanelPortIndex { get; set; }
            public int GlobalPortIndex { get; set; }
            public String Letter { get; set; }
        }

        /// <summary>
        /// Lazy iterator: the hub is read when enumeration starts. Panels are taken in Index order
        /// with 1-based port numbers, and the global index is 0-based: panel Index 2 with 4 ports
        /// gives port 3 the global index (2 - 1) * 4 + 3 - 1 = 6, which also picks its letter.
        /// Panels with no DMX ports yield nothing.
        /// </summary>
        public IEnumerable<DmxPortInfo> GetDmxPorts()
        {
            var panels = AcwPanelHub.GetPanels();
            foreach (PanelInformation panel in panels.OrderBy(p => p.Index))
            {
                for (int portIndex = 1; portIndex <= panel.DmxPortCount; ++portIndex)
                {
                    int globalPortIndex = (panel.Index - 1) * panel.DmxPortCount + portIndex - 1;
                    yield return new DmxPortInfo
                    {
                        PanelInfo = panel,
                        PanelPortIndex = portIndex,
                        GlobalPortIndex = globalPortIndex,
                        Letter = NumberToLettersFormatter.NumberToLetter(globalPortIndex)
                    };
                }
            }
        }


        /// <summary>
        /// Raised synchronously on whichever queue thread processed the input.
        /// </summary>
        void StimulusRecieved(Stimulus stimulusEvent)
        {
            if (StimulusEvent != null)
            {
                StimulusEventArgs args = new StimulusEventArgs()
                {
                    StimulusData = stimulusEvent
                };
                StimulusEvent(this, args);
            }
        }

        /// <summary>
        /// Any negative panel id means all panels.
        /// </summary>
        public void ResetPanelState()
        {
            ResetPanelState(-1);
        }

        /// <summary>
        /// Resets each matching item, then pushes only LEDs whose state is marked changed.
        /// </summary>
        public void ResetPanelState(int panelId)
        {
            foreach (PanelItem item in panelItemLibrary.GetAllItems())
            {
                if (panelId < 0 || panelId == item.PanelId)
                {
                    item.Reset();
                }
            }
            UpdateLedLevels();
        }

        /// <summary>
        /// Guarded by refreshLock, together with arming RefreshTimer.
        /// </summary>
        private Boolean panelResetInProgress = false;

        private Timer RefreshTimer;

        private object refreshLock = new object();

        public bool PanelRefreshInProgress
        {
            get
            {
                lock (refreshLock)
                {
                    return panelResetInProgress;
                }
            }
            // Setting true re-arms the refresh timer each time; setting false after true raises
            // PanelRefreshComplete after the lock is released, so handlers do not run while
            // holding refreshLock. Setting false when already false raises nothing.
            protected set
            {
                bool refreshCompleted = false;
                lock (refreshLock)
                {
                    if (panelResetInProgress && !value)
                    {
                        refreshCompleted = true;
                    }
                    panelResetInProgress = value;
                    if (panelResetInProgress)
                    {
                        RefreshTimer.Change(ResetDetectTimeWindow, 0);
                    }
                }
                if (refreshCompleted)
                {
                    OnRefreshComplete();
                }
            }
        }

        void OnRefreshComplete()
        {
            if (PanelRefreshComplete != null)
            {
                PanelRefreshComplete(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every input read during a refresh pushes the deadline back: refresh at 0 s with reads at
        /// 0.3 s and 0.8 s completes at 1.8 s.
        /// </summary>
        protected void PanelItemRead()
        {
            if (PanelRefreshInProgress)
            {
                RefreshTimer.Change(ResetDetectTimeWindow, 0);
            }
        }

        protected void ResetTimerFired(Object context)
        {
            PanelRefreshInProgress = false;
        }

        public void RefreshPanelState()
        {
            RefreshPanelState(-1);
        }

        /// <summary>
        /// The in-progress flag is set first so that readings answering this refresh extend the
        /// window. Items are marked uninitialised and LEDs marked changed so UpdateLedLevels
        /// resends every LED of the refreshed panels; the hub is then asked for item 0 of each
        /// panel in use, or of just the given panel.
        /// </summary>
        public void RefreshPanelState(int panelId)
        {
            PanelRefreshInProgress = true;
            foreach (PanelItem item in panelItemLibrary.GetAllItems())
            {
                if (panelId < 0 || panelId == item.PanelId)
                {
                    item.SetUninitialised();
                    if (item.IsLed())
                        item.LedState.Changed = true;
                }
            }
            if (acwPanelHub != null)
            {
                if (panelId < 0)
                {
                    foreach (int pid in panelItemLibrary.PanelsInUse)
                    {
                        acwPanelHub.RefreshPanel(new UsbPanelItem(pid, 0));
                    }
                }
                else
                {
                    acwPanelHub.RefreshPanel(new UsbPanelItem(panelId, 0));
                }
            }
            UpdateLedLevels();
        }

        /// <summary>
        /// One timestamp is shared by the whole batch, and each key is queued as item type
        /// "button".
        /// </summary>
        private void OnKeyPress(List<KeyValue> values)
        {
            try
            {
                var time = DateTime.UtcNow;
                PanelItemRead();
                foreach (KeyValue value in values)
                {
                    this.KeyPressBuffer.Invoke(KeyPressDelegate, value, "button", time);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }
        /// <summary>
        /// Only values passing Verify for their own panel reach the state logic; others are dropped
        /// silently.
        /// </summary>
        private void ProcessKeyPress(KeyValue value, String itemType, DateTime timestamp)
        {
            try
            {
                PanelItemRead();

                if (value.Verify(value.PanelId))
                {
                    ProcessKeyPressUnverified(value, itemType, timestamp);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }

        }

        /// <summary>
        /// Returns false for unmapped items. The new state is stored before events are raised, so
        /// handlers see the updated state: 0 or -1 to 1 raises KeyDown, 1 to 0 raises KeyUp, and a
        /// repeated 1 or any other value raises nothing.
        /// </summary>
        private bool ProcessKeyPressUnverified(KeyValue value, string itemType, DateTime timestamp)
        {
            PanelItem key = panelItemLibrary.LookupItem(value.PanelId, value.ItemId, itemType);
            if (key != null)
            {
                PanelItemEventArgs args = GetPanelItemEventArgs(key);
                int oldResult = key.State;
                args.OldValue = oldResult;
                args.TimeStamp = timestamp;
                key.State = value.Value;
                if (value.Value == 1)
                {
                    if (oldResult == 0 || oldResult == -1)
                    {
                        if (KeyDown != null)
                            KeyDown(this, args);
                    }
                }
                if (value.Value == 0)
                {
                    if (oldResult == 1)
                    {
                        if (KeyUp != null)
                            KeyUp(this, args);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns -1 when no item matches class, group and index.
        /// </summary>
        public int GetLastState(string itemClass, int itemIndex)
        {
            return GetLastState(itemClass, PanelItem.NoGroupValue, itemIndex);
        }

        public int GetLastState(string itemClass, string itemGroup, int itemIndex)
        {
            PanelItem value = panelItemLibrary.LookupItem(itemClass, itemGroup, itemIndex);
            if (value != null)
                return value.State;
            return -1;
        }

        [MenuAction("SelectSoloLed", typeof(SelectSingleInClassHandler))]
        public void SelectSoloLed(string itemClass, int ledIndex)
        {
            SelectSoloLedInGroup(itemClass, PanelItem.NoGroupValue, ledIndex);
        }

        [MenuAction("SelectSoloLedAtStackRoot")]
        public void SelectSoloLedAtStackFrame(string itemClass, int ledIndex)
        {
            SelectSoloLedInGroupAtStackRoot(itemClass, PanelItem.NoGroupValue, ledIndex);
        }

        /// <summary>
        /// Does nothing for an unknown class. The LED with the matching index is switched on and
        /// every other LED of the class and group off; non-LED items are skipped. Only LEDs whose
        /// state actually changed are then sent.
        /// </summary>
        [MenuAction("SelectSoloLedInGroup", typeof(SelectSingleInClassAndGroupHandler) )]
        public void SelectSoloLedInGroup(string itemClass, string group, int index)
        {
            if (panelItemLibrary.DoesClassExists(itemClass))
            {
                foreach (PanelItem item in panelItemLibrary.GetItemsInClassAndGroup(itemClass, group))
                {
                    if (item.IsLed())
                    {
                        if (item.Index == index)
                        {
                            item.LedState.On = true;
                        }
                        else
                        {
                            item.LedState.On = false;
                        }
                    }
                }
                UpdateLedLevels();
            }
        }

        /// <summary>
        /// Works on the frame at index stackSize - 1 of each LED's state stack. Only when the stack
        /// holds a single frame is the change signalled and sent now; with more frames the new on
        /// state is left deferred.
        /// </summary>
        [MenuAction("SelectSoloLedInGroupAtStackRoot")]
        public void SelectSoloLedInGroupAtStackRoot(string itemClass, string group, int index)
        {
            if (!panelItemLibrary.DoesClassExists(itemClass))
                return;

            foreach (PanelItem item in panelItemLibrary.GetItemsInClassAndGroup(itemClass, group)
                                                       .Where(it => it.IsLed()))
            {
                int stackSize = item.GetLedStateStackSize();
                ILedState currentFrame = item.GetLedStateStackFrame(stackSize - 1);
                if (currentFrame != null)
                {
                    currentFrame.SetOnStateDeferUpdate(item.Index == index);
                    if (stackSize == 1)
                    {
                        currentFrame.OnChanged();
                        UpdateLedLevel(item);
                    }
                }
            }
        }

        [MenuAction("SelectLed", typeof(SelectMultipleInClassHandler))]
        public void SelectLed(string itemClass, List<int> indexes)
        {
            SelectLed(itemClass, PanelItem.NoGroupValue, indexes);
        }

        /// <summary>
        /// LEDs whose index is in the list go on and all others in the class and group go off;
        /// duplicate indexes have no extra effect.
        /// </summary>
        public void SelectLed(string itemClass, string group, List<int> indexes)
        {
            if (panelItemLibrary.DoesClassExists(itemClass))
            {
                foreach (PanelItem item in panelItemLibrary.GetItemsInClassAndGroup(itemClass, group))
                {
                    if (item.IsLed())
                        item.LedState.On = indexes.Contains(item.Index);
                }
                UpdateLedLevels();
            }
        }

        [MenuAction("LedLevel", typeof(ItemLevelHandler) )]
        public void SetLedLevel(string itemClass, int index, float level)
        {
            SetLedLevel(itemClass, PanelItem.NoGroupValue, index, level);
        }

        [MenuAction("SetLedFull", typeof(ClassIndexValueHandler))]
        public void SetLedFull(string itemClass, int index, Boolean on)
        {
            SetLedLevel(itemClass, PanelItem.NoGroupValue, index, on ? 1f : 0f);
        }

        /// <summary>
        /// Intensity and Static are set under the render lock so the animation tick cannot read a
        /// half-updated LED; UpdateLedLevel takes the same lock again, which Monitor allows on the
        /// same thread.
        /// </summary>
        public void SetLedLevel(string itemClass, string itemGroup, int index, float level)
        {
            var matches = panelItemLibrary.LookupItems(itemClass, itemGroup, index);
            if (matches != null)
            {
                foreach (PanelItem match in matches)
                {
                    if (match.IsLed())
                    {
                        lock (match.LedState.RenderLock)
                        {
                            match.LedState.Intensity = level;
                            match.LedState.State = LedState.FlashStates.Static;
                            UpdateLedLevel(match);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the flash state; nothing is sent here, so the animation tick or a later
        /// update shows the change.
        /// </summary>
        public void SetLedState(string itemClass, string itemGroup, int index, LedState.FlashStates state)
        {
            var matches = panelItemLibrary.LookupItems(itemClass, itemGroup, index);
            if (matches != null)
            {
                foreach (PanelItem match in matches)
                {
                    if (match.IsLed())
                    {
                        match.LedState.State = state;
                    }
                }
            }
        }

        [MenuAction("LedOn", typeof(ClassIndexHandler))]
        public void LedOn(string itemClass, int index)
        {
            LedOnOff(itemClass, index, true);
        }

        [MenuAction("LedOff", typeof(ClassIndexHandler))]
        public void LedOff(string itemClass, int index)
        {
            LedOnOff(itemClass, index, false);
        }

        /// <summary>
        /// itemClass may hold several class names, each handled separately. Each falls back to the
        /// whole class when no item matches the index but the class exists.
        /// </summary>
        [MenuAction("SetLedFlash", typeof(ClassIndexValueHandler))]
        public void SetLedFlash(string itemClass, int index, Boolean on)
        {
            foreach (String itemClassCandidate in ActionParameter.SplitStringList(itemClass, true))
            {
                var items = panelItemLibrary.LookupItems(itemClassCandidate, index);
                if (items == null && panelItemLibrary.DoesClassExists(itemClassCandidate))
                {
                    items = panelItemLibrary.GetAllItemsInClass(itemClassCandidate).ToList();
                }
                if (items != null)
                {
                    foreach (PanelItem item in items)
                    {
                        if (item.IsLed())
                        {
                            if (on)
                                LedFlashOn(item);
                            else
                                LedFlashOff(item);
                        }
                    }
                }
            }
        }

        [MenuAction("SetLed", typeof(ClassIndexValueHandler))]
        public void SetLed(string itemClass, int index, Boolean value)
        {
            LedOnOff(itemClass, index, value);
        }

        /// <summary>
        /// Same as SetLed, but writes OverrideOn on LEDs whose state is an OverrideLedState, which
        /// the plain On flag does not touch.
        /// </summary>
        [MenuAction("SetLedOverride")]
        public void SetLedOverride(string itemClass, int index, Boolean value)
        {
            LedOnOff(itemClass, index, value,true);
        }


        [MenuAction("SetColourLed", typeof(ClassGroupIndexColourHandler))]
        public void SetColourLed(string itemClass, string itemGroup, int index, int alpha, int red, int green, int blue)
        {
            // The int arguments are cast to byte, which keeps the low 8 bits: 300 becomes 44.
            SetColourLed(itemClass, itemGroup, index, new PanelLedColour((byte)alpha, (byte)red, (byte)green, (byte)blue) );
        }

        /// <summary>
        /// Expects the item's LedState to be a ColourLedState, since the cast throws otherwise;
        /// level and colour are set and sent under the render lock.
        /// </summary>
        public void SetColourLed(string itemClass, string itemGroup, int index, PanelLedColour value)
        {
            PanelItem item = panelItemLibrary.LookupItem(itemClass, itemGroup, index);
            if (item != null && item.IsLed())
            {
                lock (item.LedState.RenderLock)
                {
                    ColourLedState led = (ColourLedState)item.LedState;
                    led.Intensity = value.Level;
                    led.RedLevel = value.Red;
                    led.GreenLevel = value.Green;
                    led.BlueLevel = value.Blue;
                    UpdateLedLevel(item);
                }
            }
        }

        /// <summary>
        /// When no item matches the index but the class exists, the whole class is switched, so an
        /// out-of-range index affects every LED of that class.
        /// </summary>
        public void LedOnOff(string itemClass, int index, bool value, bool tryOverride=false)
        {
            IEnumerable<PanelItem> items = panelItemLibrary.LookupItems(itemClass, index);
            if (items == null && panelItemLibrary.DoesClassExists(itemClass) )
            {
                items = panelItemLibrary.GetAllItemsInClass(itemClass);
            }
            if (items != null)
            {
                foreach (PanelItem item in items)
                {
                    if (item.IsLed())
                    {
                        OverrideLedState overrideLed = tryOverride ? item.LedState as OverrideLedState : null;
                        if (overrideLed != null)
                        {
                            overrideLed.OverrideOn = value;
                        }
                        else
                        {
                            item.LedState.On = value;
                        }
                        UpdateLedLevel(item);
                    }
                }
            }
        }

        /// <summary>
        /// Listed indexes start pulsing; the others fall from Pulsing to Decaying, and items in any
        /// other state are left alone.
        /// </summary>
        [MenuAction("PulseLedsInGroup", typeof(SelectMultilpleInClassAndGroupHandler))]
        public void PulseLedsInGroup(string itemClass, string group, List<Int32> indexes)
        {
            if (panelItemLibrary.DoesClassExists(itemClass))
            {
                foreach (PanelItem item in panelItemLibrary.GetItemsInClassAndGroup(itemClass, group))
                {
                    if (indexes.Contains(item.Index))
                    {
                        LedPulseOn(item);
                    }
                    else
                    {
                        LedPulseOff(item);
                    }
                }
                UpdateLedLevels();
            }
        }

        /// <summary>
        /// The two index lists are concatenated, so an index in either list pulses.
        /// </summary>
        [MenuAction("PulseLedsInGroupMerge", typeof(SelectMultilpleInClassAndTwoGroupsHandler))]
        public void PulseLedsInGroupMerge(string itemClass, string group, List<Int32> indexesGroup1, List<Int32> indexesGroup2)
        {
            List<Int32> indexes = new List<Int32>(indexesGroup1);
            indexes.AddRange(indexesGroup2);
            PulseLedsInGroup(itemClass, group, indexes);
        }

        [MenuAction("LedPulseOn", typeof(ClassIndexHandler))]
        public void LedPulseOn(string itemClass, int index)
        {
            var items = panelItemLibrary.LookupItems(itemClass, index);
            if (items != null)
            {
                foreach (PanelItem item in items)
                {
                    if (item.IsLed())
                    {
                        LedPulseOn(item);
                    }
                }
            }
        }
        [MenuAction("LedPulseOff", typeof(ClassIndexHandler))]
        public void LedPulseOff(string itemClass, int index)
        {
            var items = panelItemLibrary.LookupItems(itemClass, index);
            if (items != null)
            {
                foreach (PanelItem item in items)
                {
                    if (item.IsLed())
                    {
                        LedPulseOff(item);
                    }
                }
            }
        }

        protected void LedPulseOn(PanelItem item)
        {
            item.LedState.State = LedState.FlashStates.Pulsing;
        }


        /// <summary>
        /// Only a pulsing LED changes; it enters Decaying rather than stopping at once.
        /// </summary>
        protected void LedPulseOff(PanelItem item)
        {
            if (item.LedState.State == LedState.FlashStates.Pulsing)
            {
                item.LedState.State = LedState.FlashStates.Decaying;

            }
        }

        /// <summary>
        /// An empty list turns every flashing LED of the class with no group back to static.
        /// </summary>
        [MenuAction("FlashLedsOff")]
        public void SetAllLedsFlashState(string itemClass)
        {
            FlashLeds(itemClass, new List<Int32>());
        }


        [MenuAction("FlashLeds", typeof(SelectMultipleInClassHandler))]
        public void FlashLeds(string itemClass, List<Int32> indexes)
        {
            FlashLeds(itemClass, PanelItem.NoGroupValue, indexes);
        }

        [MenuAction("FlashLedsInGroup", typeof(SelectMultilpleInClassAndGroupHandler))]
        public void FlashLeds(string itemClass, string group, List<Int32> indexes)
        {
            if (panelItemLibrary.DoesClassExists(itemClass))
            {
                IEnumerable<PanelItem> items = panelItemLibrary.GetItemsInClassAndGroup(itemClass, group)
                                                            .Where(item => item.IsLed());
                foreach (PanelItem item in items)
                {
                    if (indexes.Contains(item.Index))
                    {
                        LedFlashOn(item);
                    }
                    else
                    {
                        LedFlashOff(item);
                    }
                }
                UpdateLedLevels();
            }
        }

        protected void LedFlashOn(PanelItem item)
        {
            item.LedState.State = LedState.FlashStates.Flashing;
        }

        /// <summary>
        /// Only a flashing LED changes; it goes Static and its level is sent right away.
        /// </summary>
        protected void LedFlashOff(PanelItem item)
        {
            if (item.LedState.State == LedState.FlashStates.Flashing)
            {
                item.LedState.State = LedState.FlashStates.Static;
                UpdateLedLevel(item);
            }
        }

        /// <summary>
        /// Works only on items of the class with no group; listed LEDs start short-off flashing and
        /// the rest of those that were doing so return to static.
        /// </summary>
        [MenuAction("ShortOffFlashLeds", typeof(SelectMultipleInClassHandler))]
        public void ShortOffFlashLeds(string itemClass, List<Int32> indexes)
        {
            if (panelItemLibrary.DoesClassExists(itemClass))
            {
                IEnumerable<PanelItem> items = panelItemLibrary.GetItemsInClassAndNoGroup(itemClass)
                                                            .Where(item => item.IsLed());
                foreach (PanelItem item in items)
                {
                    if (indexes.Contains(item.Index))
                    {
                        LedShortOffFlashOn(item);
                    }
                    else
                    {
                        LedShortOffFlashOff(item);
                    }
                }
                UpdateLedLevels();
            }
        }

        public void LedShortOffFlashOn(PanelItem item)
        {
            item.LedState.State = LedState.FlashStates.ShortOffFlashing;
        }

        /// <summary>
        /// Unlike LedFlashOff this does not send anything; callers such as ShortOffFlashLeds send
        /// afterwards.
        /// </summary>
        public void LedShortOffFlashOff(PanelItem item)
        {
            if (item.LedState.State == LedState.FlashStates.ShortOffFlashing)
            {
                item.LedState.State = LedState.FlashStates.Static;
            }
        }

        [MenuAction("LedPulseOnce", typeof(ClassGroupIndexHandler))]
        public void LedPulseOnce(string itemClass, string itemGroup, int index)
        {
            var matches = panelItemLibrary.LookupItems(itemClass, itemGroup, index);
            if (matches != null)
            {
                foreach (PanelItem match in matches)
                {
                    if (match.IsLed())
                    {
                        LedPulseOnce(match);
                    }
                }
            }
        }

        /// <summary>
        /// A null item is ignored.
        /// </summary>
        public void LedPulseOnce(PanelItem item)
        {
            if (item != null)
            {
                item.LedState.State = LedState.FlashStates.PulseOnce;
            }
        }



        /// <summary>
        /// Sends one batch per LED kind for every animated LED. With no panel client the tick does
        /// nothing but still re-arms.
        /// </summary>
        private void animateTimer_Tick(object empty)
        {
            try
            {
                if (acwPanel == null)
                {
                    return;
                }
                // Called before any LED Level is read this tick.
                LedState.SetAnimateLevelsForNow();
                int levelType = PanelItem.ItemNameToId("levelLed");
                int colourType = PanelItem.ItemNameToId("colourLed");
                List<ILedState> animateLedList;
                lock (LedState.AnimateListLock)
                {
                    // Copies the animated list under its lock so the loop does not hold that lock
                    // while taking each LED's render lock.
                    animateLedList = new List<ILedState>(LedState.AnimatedLeds);
                }
                List<LedValue> levelLedValues = new List<LedValue>();
                List<LedValue> binaryLedValues = new List<LedValue>();
                List<LedColour> colourLedValues = new List<LedColour>();


                foreach (ILedState led in animateLedList)
                {
                    PanelItem item = led.Item;
                    // Anything that is neither a level nor a colour LED is sent as an on/off
                    // value.
                    if (item.Type == levelType)
                    {
                        lock (led.RenderLock)
                        {
                            levelLedValues.Add(new LedValue(item.PanelId, item.PanelItemId, led.Level));
                        }
                    }
                    else if (item.Type == colourType)
                    {
                        lock (led.RenderLock)
                        {
                            ColourLedState ledState = item.LedState as ColourLedState;
                            colourLedValues.Add(new LedColour(item.PanelId, item.PanelItemId, (byte)item.LedState.Level, ledState.RedLevel, ledState.GreenLevel, ledState.BlueLevel));
                        }
                    }
                    else
                    {
                        lock (led.RenderLock)
                        {
                            binaryLedValues.Add(new LedValue(item.PanelId, item.PanelItemId, led.Level));
                        }
                    }

                    PublishLedLevel(item, led.Level);
                }
                if (levelLedValues.Count > 0)
                {
                    AcwLeds.LedLevel(levelLedValues);
                }
                if (colourLedValues.Count > 0)
                {
                    AcwLeds.LedColour(colourLedValues);
                }
                if (binaryLedValues.Count > 0)
                {
                    AcwLeds.LedOnOff(binaryLedValues);
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged as Critical; the finally block still schedules the next
                // tick 60 ms later.
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
            finally
            {
                animateTimer.Change(60, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Sends the colour with the LED's intensity and then an explicit on command of 1; nothing
        /// is sent while the LED client is null.
        /// </summary>
        private void SetColourLedLevel(PanelItem item)
        {
            lock (item.LedState.RenderLock)
            {
                if (acwLeds != null)
                {
                    List<LedColour> values = new List<LedColour>();
                    ColourLedState led = item.LedState as ColourLedState;
                    values.Add(new LedColour(item.PanelId, item.PanelItemId, (byte)led.Intensity, led.RedLevel, led.GreenLevel, led.BlueLevel));
                    AcwLeds.LedColour(values);

                    // Make sure its on.
                    List<LedValue> onOffValues = new List<LedValue>();
                    onOffValues.Add(new LedValue(item.PanelId, item.PanelItemId, 1));
                    AcwLeds.LedOnOff(onOffValues);
                }
            }
        }

        private void SetLevelLedLevel(PanelItem item)
        {
            lock (item.LedState.RenderLock)
            {
                if (acwLeds != null)
                {

                    List<LedValue> values = new List<LedValue>();
                    values.Add(new LedValue(item.PanelId, item.PanelItemId, item.LedState.Level));
                    AcwLeds.LedLevel(values);
                    PublishLedLevel(item, item.LedState.Level);
                }
            }
        }

        private void SetBinaryLedLevel(PanelItem item)
        {
            lock (item.LedState.RenderLock)
            {
                if (acwLeds != null)
                {
                    List<LedValue> values = new List<LedValue>();
                    values.Add(new LedValue(item.PanelId, item.PanelItemId, item.LedState.Level));
                    AcwLeds.LedOnOff(values);
                    PublishLedLevel(item, item.LedState.Level);
                }
            }
        }

        /// <summary>
        /// Visits level, binary and colour LEDs in that order; UpdateLedLevel skips any whose state
        /// is not marked changed.
        /// </summary>
        private void UpdateLedLevels()
        {
            IEnumerable<PanelItem> levelItems = panelItemLibrary.LevelLeds;
            IEnumerable<PanelItem> binaryItems = panelItemLibrary.BinaryLeds;
            IEnumerable<PanelItem> colourItems = panelItemLibrary.ColourLeds;

            foreach (PanelItem item in levelItems)
            {
                UpdateLedLevel(item);
            }
            foreach (PanelItem item in binaryItems)
            {
                UpdateLedLevel(item);
            }
            foreach (PanelItem item in colourItems)
            {
                UpdateLedLevel(item);
            }
        }

        /// <summary>
        /// Only static LEDs are written here, since animated states go out through the animation
        /// tick. Changed is cleared in both cases, so a change made while animating is not resent
        /// here later. Colour LEDs send their colour only when it changed, then their level.
        /// </summary>
        private void UpdateLedLevel(PanelItem item)
        {
            lock (item.LedState.RenderLock)
            {
                if (item.LedState.Changed)
                {
                    if (item.LedState.State == LedState.FlashStates.Static)
                    {
                        LevelLedState ledState = item.LedState as LevelLedState;
                        if (ledState != null)
                        {
                            ColourLedState rgb = ledState as ColourLedState;
                            if (rgb != null && rgb.ColourChanged)
                            {
                                SetColourLedLevel(item);
                                rgb.ColourChanged = false;
                            }
                            SetLevelLedLevel(item);
                        }
                        else
                        {
                            SetBinaryLedLevel(item);
                        }
                    }
                    item.LedState.Changed = false;
                }
            }
        }

        /// <summary>
        /// Calls PushLedState(false) on every item of the class with no group, then resends any LED
        /// marked changed.
        /// </summary>
        [MenuAction("PushLedsInClassAndNoGroup", typeof(StringHandler))]
        public void PushLedsInClassAndNoGroup(String className)
        {
            if (panelItemLibrary.DoesClassExists(className))
            {
                foreach (PanelItem item in panelItemLibrary.GetItemsInClassAndNoGroup(className))
                {
                    item.PushLedState(false);
                }
                UpdateLedLevels();
            }
        }
        /// <summary>
        /// Pushes with true on each matched item but sends nothing to the hardware; an unmatched
        /// index does nothing.
        /// </summary>
        [MenuAction("PushOverrideLedState")]
        public void PushOverrideLedState(String className, int index)
        {
            var items = panelItemLibrary.LookupItems(className, index);
            if (items == null)
                return;
            foreach (PanelItem item in items)
            {
                item.PushLedState(true);
            }
        }

        /// <summary>
        /// Pops each matched item's LED state without sending; an unmatched index does nothing.
        /// </summary>
        [MenuAction("PopLedState")]
        public void PopLedState(String className, int index)
        {
            var items = panelItemLibrary.LookupItems(className, index);
            if (items == null)
                return;
            foreach (PanelItem item in items)
            {
                item.PopLedState();
            }
        }

        [MenuAction("PopLedsInClassAndNoGroup", typeof(StringHandler))]
        public void PopLedsInClassAndNoGroup(String className)
        {
            if (panelItemLibrary.DoesClassExists(className))
            {
                foreach (PanelItem item in panelItemLibrary.GetItemsInClassAndNoGroup(className)
                                                           .Where(it => it.IsLed()))
                {
                    item.PopLedState();
                }
                UpdateLedLevels();
            }
        }





        /// <param name="itemClass">The type of fader/actuator to move.</param>
        /// <param name="index">The index of the fader/actuator in the list of the same type.</param>
        /// <param name="level">The level in percentage value between 1.0 (100%) and 0 (0%).</param>

        [MenuAction("SetFaderLevel", typeof(ItemLevelHandler))]
        public void SetFaderLevel(string itemClass, int index, float level)
        {
            SetFaderLevel(itemClass, PanelItem.NoGroupValue, index, level, false);
        }

        /// <summary>
        /// forceChange sends the level even when the desired level did not change and is passed on
        /// to the menu property.
        /// </summary>
        internal void SetFaderLevel(string itemClass, string itemGroup, int index, float level, bool forceChange)
        {
            var matches = panelItemLibrary.LookupItems(itemClass, itemGroup, index);
            if (matches != null)
            {
                foreach (PanelItem match in matches)
                {
                    match.FaderState.DesiredLevel = level;
                    UpdateFaderLevel(match,forceChange);
                }
            }
        }

        /// <summary>
        /// The non-short-circuit | has the same result as || here; the level is published to the
        /// menu on every call, sent or not.
        /// </summary>
        private void UpdateFaderLevel(PanelItem item, bool forceChange)
        {
            lock (item.FaderState.RenderLock)
            {
                if (item.FaderState.Changed | forceChange)
                {
                    SendFaderLevel(item);
                    item.FaderState.Changed = false;
                }
                PublishFaderLevel(item, item.FaderState.DesiredLevelRawValue, forceChange);
            }
        }

        /// <summary>
        /// Sends the desired raw level to the motor fader; nothing is sent without a panel client,
        /// and failures are logged.
        /// </summary>
        private void SendFaderLevel(PanelItem item)
        {
            try
            {

                lock (item.FaderState.RenderLock)
                {
                    if (acwPanel != null)
                    {
                        List<FaderValue> values = new List<FaderValue>();
                        values.Add(new FaderValue(item.PanelId, item.PanelItemId, item.FaderState.DesiredLevelRawValue));
                        acwPanel.MoveFader(values);
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }


        /// <summary>
        /// Opens the file read-only; a missing file throws from the FileStream constructor.
        /// </summary>
        public void LoadItemMappingXml(String filename)
        {
            LoadItemMappingXml(new FileStream(filename, FileMode.Open, FileAccess.Read));
        }

        /// <summary>
        /// Collects every manifest resource ending in ".pmx" that the optional filter accepts (the
        /// filter receives the full resource name), then loads each stream.
        /// </summary>
        public void LoadItemMappingXml(Assembly targetAssembly, Func<String, Boolean> filter = null)
        {
            Dictionary<String, Stream> streamsToLoad = new Dictionary<string, Stream>();
            foreach (String resourceName in targetAssembly.GetManifestResourceNames())
            {
                if (resourceName.EndsWith(".pmx"))
                {
                    if (filter == null || filter(resourceName))
                    {
                        streamsToLoad.Add(resourceName, targetAssembly.GetManifestResourceStream(resourceName));
                    }
                }
            }

            foreach (var stream in streamsToLoad.Values)
            {
                LoadItemMappingXml(stream);
            }
        }

        /// <summary>
        /// Classes are read first, then handle groups, signatures, watcher registration and
        /// property publishing. A class's group attribute applies to items placed directly in it,
        /// while nested group elements supply their own group name. A class without a name
        /// attribute throws.
        /// </summary>
        public void LoadItemMappingXml(Stream panelMapXml)
        {

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(panelMapXml);
            String className;
            String groupName;

            // single class or grouped
            foreach (XmlNode itemClass in xmlDocument.SelectNodes("/weltezo.panel/class"))
            {
                className = itemClass.Attributes.GetNamedItem("name").Value;
                groupName = null;
                XmlNode groupValue = itemClass.Attributes.GetNamedItem("group");
                if (groupValue != null)
                {
                    groupName = groupValue.Value;
                }

                foreach (XmlNode group in itemClass.SelectNodes("group"))
                {
                    LoadItemFromXml(group, className, group.SelectSingleNode("@name").Value);
                }
                LoadItemFromXml(itemClass, className, groupName);
            }

            foreach (XmlNode value in xmlDocument.SelectNodes("/weltezo.panel/handles/" + HandleGroupDescription.XmlName))
            {
                var hnd = new HandleGroupDescription(value);
                HandleGroups[hnd.Id] = hnd;
            }

            foreach (XmlNode value in xmlDocument.SelectNodes("/weltezo.panel/signatures/panel"))
            {
                var id = value.SelectSingleNode("@id");
                if (id != null)
                {
                    // The panel id is parsed with int.Parse and the element's inner XML is passed
                    // unchanged to AcwSigning.OpenKey.
                    AcwSigning.OpenKey(int.Parse(id.Value), value.InnerXml);
                }
            }

            // Watchers register under the "Panel" name each time any document is loaded.
            foreach (PanelWatcher watchPanel in panelItemLibrary.WatchPanels)
            {
                watchPanel.RegisterInterfaces("Panel");
            }

            // The publishing flags must be set before loading, as properties are registered only
            // here. Colour LEDs are not included, so PublishLedLevel finds no property for them;
            // items sharing class and index share one property.
            if (PublishLedLevelsToMenu)
            {
                foreach (var item in panelItemLibrary.BinaryLeds.Concat(panelItemLibrary.LevelLeds))
                {
                    String propertyName = BuildPropertyId(item);
                    if (!Provider.PropertyExists(propertyName))
                    {
                        Provider.RegisterProperty(propertyName);
                    }
                }
            }

            if (PublishFaderLevelsToMenu)
            {
                foreach (var item in panelItemLibrary.Faders)
                {
                    string propertyName = BuildFaderPropertyId(item);
                    if (!Provider.PropertyExists(propertyName))
                    {
                        Provider.RegisterProperty(propertyName);
                    }
                }
            }
        }

        /// <summary>
        /// Screen elements become ScreenPanelItems with optional window attributes; every other
        /// recognised element becomes a plain PanelItem whose type is the element name. panelId,
        /// itemId and index are required and parsed with int.Parse.
        /// </summary>
        private void LoadItemFromXml(XmlNode itemClass, string className, string groupName)
        {
            foreach (XmlNode screen in itemClass.SelectNodes("screen | wpfScreen | usbScreen"))
            {
                XmlNode captionValue = screen.SelectSingleNode("@caption");
                var windowInfo = new ScreenPanelItem(int.Parse(screen.Attributes.GetNamedItem("panelId").Value),
                    int.Parse(screen.Attributes.GetNamedItem("itemId").Value),
                    screen.Name,
                    className,
                    int.Parse(screen.Attributes.GetNamedItem("index").Value),
                    groupName,
                    captionValue == null ? String.Empty : captionValue.Value);

                XmlNode fullScreenValue = screen.SelectSingleNode("@fullScreen");
                if (fullScreenValue != null)
                    windowInfo.FullScreen = Boolean.Parse(fullScreenValue.Value);

                XmlNode widthValue = screen.SelectSingleNode("@width");
                if (widthValue != null)
                    windowInfo.Width = int.Parse(widthValue.Value);

                XmlNode heightValue = screen.SelectSingleNode("@height");
                if (heightValue != null)
                    windowInfo.Height = int.Parse(heightValue.Value);

                XmlNode edidValue = screen.SelectSingleNode("@edidId");
                if (edidValue != null)
                    windowInfo.EdidMonitorId = edidValue.Value;

                XmlNode exitOnCloseValue = screen.SelectSingleNode("@exitOnClose");
                if (exitOnCloseValue != null)
                    windowInfo.ExitOnClose = Boolean.Parse(exitOnCloseValue.Value);

                XmlNode dpiScaleFactorValue = screen.SelectSingleNode("@dpiScaleFactor");
                // Parsed with the invariant culture, so "1.25" reads the same on every locale.
                if (dpiScaleFactorValue != null)
                    windowInfo.DpiScaleFactor = Double.Parse(dpiScaleFactorValue.Value, CultureInfo.InvariantCulture);

                AddPanelItemToLibrary(windowInfo, screen);
            }

            foreach (XmlNode buttonNode in itemClass.SelectNodes("button | fader | wheel | roller | binaryLed | levelLed | colourLed |watchPanel | brightness | contrast"))
            {
                XmlNode captionValue = buttonNode.SelectSingleNode("@caption");
                PanelItem newPanelItem = new PanelItem(int.Parse(buttonNode.Attributes.GetNamedItem("panelId").Value),
                    int.Parse(buttonNode.Attributes.GetNamedItem("itemId").Value),
                    buttonNode.Name,
                    className,
                    int.Parse(buttonNode.Attributes.GetNamedItem("index").Value),
                    groupName,
                    captionValue == null ? string.Empty : captionValue.Value);

                XmlNode levelScaleFactor = buttonNode.SelectSingleNode("@levelScaleFactor");
                if (levelScaleFactor != null)
                {
                    // Invariant culture here as well: "0.5" means one half regardless of the
                    // machine's decimal separator.
                    newPanelItem.LevelScaleFactor = float.Parse(levelScaleFactor.Value, CultureInfo.InvariantCulture);
                }

                AddPanelItemToLibrary(newPanelItem, buttonNode);
            }
        }

        /// <summary>
        /// An optional condition attribute is kept as the script of a MenuEvent attached to the
        /// item before it joins the library.
        /// </summary>
        private void AddPanelItemToLibrary(PanelItem newPanelItem, XmlNode xml)
        {
            XmlNode conditionXml = xml.SelectSingleNode("@condition");
            if (conditionXml != null)
            {
                MenuEvent condition = new MenuEvent();
                condition.Script = conditionXml.Value;
                newPanelItem.Condition = condition;
            }
            panelItemLibrary.Add(newPanelItem);
        }

        /// <summary>
        /// Timers are disposed first so no animation or pulse tick runs against clients being
        /// disconnected, and the fader queue is stopped before its disposal; handlers are detached
        /// before the hardware is disconnected.
        /// </summary>
        public void Dispose()
        {
            if (animateTimer != null)
                animateTimer.Dispose();
            if (itemPulseTimer != null)
                itemPulseTimer.Dispose();

            if (FaderProcessBuffer != null)
            {
                FaderProcessBuffer.Stop();
                FaderProcessBuffer.Dispose();
            }
            AudioInputBuffer.UnhandledException -= OnInvokeUnhandledException;
            DmxInputBuffer.UnhandledException -= OnInvokeUnhandledException;
            MidiCommandBuffer.UnhandledException -= OnInvokeUnhandledException;
            KeyPressBuffer.UnhandledException -= OnInvokeUnhandledException;
            DisconnectAcw();

            base.Dispose();
        }


        public ICollection<PanelItem> Screens
        {
            get { return panelItemLibrary.Screens; }
        }

        public ICollection<PanelItem> WpfScreens
        {
            get { return panelItemLibrary.WpfScreens; }
        }

        /// <summary>
        /// Returns the first watcher whose ClassName equals id exactly, or null when none does.
        /// </summary>
        public PanelWatcher GetPanelWatch(String id)
        {
            foreach (PanelWatcher watcher in panelItemLibrary.WatchPanels)
            {
                if (watcher.ClassName == id)
                    return watcher;
            }
            return null;
        }

        

        public bool PublishLedLevelsToMenu
        {
            get { return publishLedLevelsToMenu; }
            set { publishLedLevelsToMenu = value; }
        }

        bool publishLedLevelsToMenu = false;

        protected string BuildPropertyId(PanelItem item)
        {
            return String.Format("Panel.LedLevel.{0}.{1}", item.ClassName, item.Index);
        }


        /// <summary>
        /// Level LEDs are scaled so 255 gives 1 and 128 about 0.502; nothing is published unless
        /// the property was registered at load time.
        /// </summary>
        protected void PublishLedLevel(PanelItem item, Int32 level)
        {
            if (PublishLedLevelsToMenu)
            {
                String propertyId = BuildPropertyId(item);
                if (Provider.PropertyExists(propertyId))
                {
                    if (item.Type == PanelItem.ItemNameToId("levelLed"))
                    {
                        Provider.SetProperty(propertyId, (float)level / (float)byte.MaxValue);
                    }
                    else
                    {
                        // The expectation is that both Color Leds and Binary Leds have values 0 or 1.
                        Provider.SetProperty(propertyId, level);
                    }
                }
            }
        }

        public bool PublishFaderLevelsToMenu
        {
            get { return publishFaderLevelsToMenu; }
            set { publishFaderLevelsToMenu = value; }
        }

        bool publishFaderLevelsToMenu = false;

        protected string BuildFaderPropertyId(PanelItem item)
        {
            return String.Format("Panel.FaderLevel.{0}.{1}", item.ClassName, item.Index);
        }


        /// <summary>
        /// Writes as owner and passes forceChange through; nothing is published unless the property
        /// was registered at load time.
        /// </summary>
        protected void PublishFaderLevel(PanelItem item, Int32 level, bool forceChange)
        {
            if (PublishFaderLevelsToMenu)
            {
                String propertyId = BuildFaderPropertyId(item);
                ActionParameter property;
                if (Provider.TryGetProperty(propertyId, out property))
                {
                    if (item.Type == PanelItem.ItemNameToId("fader"))
                    {
                        // Only items of type fader are scaled to 0..1, with 255 giving 1.
                        // Other items publish the raw value.
                        property.SetValue(level / (float)byte.MaxValue, MenuPropertyAuthorCredentials.Owner, forceChange);
                    }
                    else
                    {
                        property.SetValue(level, MenuPropertyAuthorCredentials.Owner, forceChange);
                    }
                }
            }
        }

        #region Midi Support


        public delegate void MidiNoteHandler(int channel, int data1, int data2);

        /// <summary>
        /// Channel and data values are cast to byte, keeping the low 8 bits: 256 becomes 0.
        /// </summary>
        [MenuAction("Midi.NoteOn", typeof(MidiNoteHandler))]
        public void MidiNoteOn(int channel, int data1, int data2)
        {
            SendMidiCommand((byte)channel, MidiCommands.NoteOn, (byte)data1, (byte)data2);
        }

        [MenuAction("Midi.NoteOff", typeof(MidiNoteHandler))]
        public void MidiNoteOff(int channel, int data1, int data2)
        {
            SendMidiCommand((byte)channel, MidiCommands.NoteOff, (byte)data1, (byte)data2);
        }


        /// <summary>
        /// Sends the same command to item 0 of every MIDI-role panel the hub reports; nothing is
        /// sent without a MIDI client.
        /// </summary>
        public void SendMidiCommand(byte channel, MidiCommands command, byte data1, byte data2)
        {
            if (acwMidiPanel != null)
            {
                List<PanelInformation> panels = acwPanelHub.GetPanelsByRole(PanelRoles.Midi);
                foreach (PanelInformation panel in panels)
                {
                    acwMidiPanel.SendMidiCommandMessage(new MidiCommand(panel.PanelId, 0, channel, command, new byte[] { data1, data2 }));
                }
            }
        }

        /// <summary>
        /// The hex string is converted by HexToByteArray and the same bytes go to item 0 of every
        /// MIDI-role panel.
        /// </summary>
        [MenuAction("Midi.Send", typeof(StringHandler))]
        public void SendMidiData(String data)
        {
            if (acwMidiPanel != null)
            {
                List<PanelInformation> panels = acwPanelHub.GetPanelsByRole(PanelRoles.Midi);
                foreach (PanelInformation panel in panels)
                {
                    acwMidiPanel.SendMidiDatMessage(new MidiData(panel.PanelId, 0, HexToByteArray(data)));
                }
            }
        }

        /// <summary>
        /// The keys only decide whether the keep-alive keeps running; MidiPortKeepAlive opens the
        /// same input port on every MIDI panel whatever the keys contain.
        /// </summary>
        private HashSet<String> openMidiPorts = new HashSet<string>();
        private Timer midiPortOpenTimer;
        TimeSpan midiKeepAliveTimeout = new TimeSpan(0, 1, 00);

        [MenuAction("OpenMidiPort")]
        public void OpenMidiPort(string key)
        {
            openMidiPorts.Add(key);
            if (midiPortOpenTimer == null)
            {
                midiPortOpenTimer = new Timer(MidiPortKeepAlive);
            }
            midiPortOpenTimer.Change(0, Timeout.Infinite);
        }

        [MenuAction("CloseMidiPort")]
        public void CloseMidiPort(string key)
        {
            lock (openMidiPorts)
            {
                openMidiPorts.Remove(key);
            }
        }

        /// <summary>
        /// Each open lasts twice the keep-alive interval (Ticks &lt;&lt; 1), two minutes here,
        /// while reopening is scheduled every minute, so each open is renewed halfway through its
        /// lifetime. Scheduling stops once no key remains.
        /// </summary>
        public void MidiPortKeepAlive(object state)
        {
            try
            {
                if (acwMidiPanel != null)
                {
                    List<PanelInformation> panels = acwPanelHub.GetPanelsByRole(PanelRoles.Midi);
                    foreach (PanelInformation panel in panels)
                    {
                        acwMidiPanel.OpenMidiPort(panel.PanelId, 0, Weltezo.Acw.UsbExpert.PortDirections.Input, TimeSpan.FromTicks(midiKeepAliveTimeout.Ticks << 1));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            finally
            {
                lock (openMidiPorts)
                {
                    if (midiPortOpenTimer != null && openMidiPorts.Any())
                    {
                        midiPortOpenTimer.Change(midiKeepAliveTimeout, TimeSpan.Zero);
                    }
                }
            }
        }

        /// <summary>
        /// Spaces are removed, then each pair of characters is read as base-16: "0A FF" gives {
        /// 0x0A, 0xFF }. An even digit count is needed, since the last Substring needs two
        /// characters, and a non-hex pair makes Convert.ToByte throw FormatException.
        /// </summary>
        public static byte[] HexToByteArray(string hexString)
        {
            hexString = hexString.Replace(" ", string.Empty);
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i += 2)
            {
                returnBytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }
            return returnBytes;
        }

        #endregion
        #region Audio Input Support

        /// <summary>
        /// Stamps the arrival time and hands the batch to the shared audio queue.
        /// </summary>
        private void AcwAudioPanel_NewAudioTrigger(List<AudioLevel> values)
        {
            try
            {
                AudioInputBuffer.Invoke(AudioTriggerDelegate, values, DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Each trigger becomes an AudioBandEvent stimulus, with the item id reported as its
        /// frequency band.
        /// </summary>
        private void ProcessAudioTrigger(List<AudioLevel> triggers, DateTime timeStamp)
        {
            try
            {
                foreach (AudioLevel trigger in triggers)
                {
                    AudioBandEvent triggerEvent = new AudioBandEvent()
                    {
                        PanelId = trigger.PanelId,
                        FrequencyBand = trigger.ItemId,
                        Level = trigger.Level,
                        TimeStamp = timeStamp,
                    };
                    StimulusRecieved(triggerEvent);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void OnNewAudioLevel(List<AudioLevel> values)
        {
            try
            {
                AudioInputBuffer.Invoke(AudioLevelDelegate, values, DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Audio levels build the same event type as triggers but go to AudioLevelChanged rather
        /// than StimulusEvent.
        /// </summary>
        private void ProcessAudioLevel(List<AudioLevel> triggers, DateTime timeStamp)
        {
            try
            {
                foreach (AudioLevel trigger in triggers)
                {
                    AudioBandEvent triggerEvent = new AudioBandEvent()
                    {
                        PanelId = trigger.PanelId,
                        FrequencyBand = trigger.ItemId,
                        Level = trigger.Level,
                        TimeStamp = timeStamp,
                    };
                    OnAudioLevelChanged(triggerEvent);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public event EventHandler<AudioBandEvent> AudioLevelChanged;

        void OnAudioLevelChanged(AudioBandEvent audioEvent)
        {
            if (AudioLevelChanged != null)
            {
                AudioLevelChanged(this, audioEvent);
            }
        }

        /// <summary>
        /// AudioSampleRate is passed to StartLevels and AudioTriggerRate to CreateTrigger.
        /// </summary>
        const float AudioSampleRate = 10;
        const float AudioTriggerRate = 50f;

        /// <summary>
        /// bandId is 1-based and converted to a 0-based byte: band 1 becomes 0, and band 0 wraps to
        /// 255 in the unchecked cast.
        /// </summary>
        public void CreateAudioTrigger(int panelId, int bandId, bool auto, float level)
        {
            byte audioBand = (byte)(bandId - 1);
            AcwAudioPanel.CreateTrigger(panelId, audioBand, auto, level, AudioTriggerRate);
        }

        public void RemoveAudioTrigger(int panelId, int bandId)
        {
            byte audioBand = (byte)(bandId - 1);
            AcwAudioPanel.RemoveTrigger(panelId, audioBand);
        }

        /// <summary>
        /// Applies the gain to every panel the hub reports, not only Audio-role panels.
        /// </summary>
        public void SetAudioGain(bool autoGain, float gain)
        {
            var audioPanels = AcwPanelHub.GetPanels();
            foreach (var panel in audioPanels)
            {
                AcwAudioPanel.SetGain(panel.PanelId, autoGain, gain);
            }
        }

        ProcessAudioTriggerHandler AudioTriggerDelegate;
        ProcessAudioTriggerHandler AudioLevelDelegate;

        /// <summary>
        /// Starts or stops level streaming on every panel the hub reports, again regardless of
        /// role.
        /// </summary>
        [MenuAction("SetAudioPanelStatus", typeof(BooleanHandler))]
        public void SetAudioPanelStatus(Boolean enabled)
        {
            var audioPanels = AcwPanelHub.GetPanels();
            foreach (var panel in audioPanels)
            {
                if (enabled)
                    AcwAudioPanel.StartLevels(panel.PanelId, AudioSampleRate);
                else
                    AcwAudioPanel.StopLevels(panel.PanelId);
            }
        }

        #endregion

        public override string XmlNodeName
        {
            get { return "panelDecoder"; }
        }

        /// <summary>
        /// Only re-reads the screen settings; panel items, LEDs and faders keep their state.
        /// </summary>
        public override void Reset()
        {
            RefreshProperties();
        }

        /// <summary>
        /// Signatures under which the menu actions above are exposed to the menu provider.
        /// </summary>
        private delegate void ClassGroupIndexColourHandler(string itemClass, string itemGroup, int index, int alpha, int red, int green, int blue);
        private delegate void ClassGroupIndexHandler(string itemClass, string itemGroup, int index);
        private delegate void ClassIndexHandler(string itemClass, int index);
        private delegate void ClassIndexValueHandler(string itemClass, int index, bool value);
        private delegate void ItemLevelHandler(string itemClass, int index, float value);
        private delegate void PanelItemEventArgsHandler(PanelItemEventArgs args);
        private delegate void ProcessAudioTriggerHandler(List<AudioLevel> triggers, DateTime timeStamp);
        private delegate void ProcessDmxInputHandler(DmxData value, DateTime timeStamp);
        private delegate void ProcessKeyPressHandler(KeyValue value, string itemType, DateTime timeStamp);
        private delegate void ProcessMidiCommandHandler(MidiCommand value, DateTime timeStamp);
        private delegate void SelectMultilpleInClassAndGroupHandler(string itemClass, string group, List<int> indexes);
        private delegate void SelectMultilpleInClassAndTwoGroupsHandler(string itemClass, string group, List<int> indexesGroup1, List<int> indexesGroup2);
        private delegate void SelectMultipleInClassHandler(string itemClass, List<int> indexes);
        public delegate void SelectSingleInClassAndGroupHandler(string itemClass, string group, int indexes);
        private delegate void SelectSingleInClassHandler(string itemClass, int index);
    }
}
