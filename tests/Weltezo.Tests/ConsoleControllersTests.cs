/*
 * Drives the console controllers through their public entry points and checks what reaches the
 * menu system. The cases are scripts run by a remote client, DMX and MIDI stimuli over a
 * threshold, a reloaded handle trigger, sACN input, signed panel keys, fader levels, UPS battery
 * changes, an LED pulse, a CSV report and the Arena panel map. Most tests load a small menu whose
 * Go button calls Remote.Apply on a Target registered with an ActionProvider, then compare the
 * values Target received, in order. Menu input runs on the executor's work queue, so tests flush
 * it before asserting. Interfaces the tests only need answered are served by RealProxy subclasses
 * whose Invoke builds the return value, and one PanelItemDecoder instance is shared across tests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Acn.Packets.sAcn;
using Acn.Sockets;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Panel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.UsbExpert;
using Weltezo.Acw.UsbExpert.Midi;
using Weltezo.Acw.UsbExpert.Ups;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Menus.Triggers;
using Weltezo.Remote;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Console.Dmx;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using Weltezo.Titan.Controllers.Console.Triggers;
using Weltezo.Titan.Controllers.Console.Ups;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.TitanEmulator;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>The console controllers (030); the menu system shares one static executor, hence the collection.</summary>
    [Collection("Menu system")]
    public class ConsoleControllersTests
    {
        /// <summary>
        /// Registered as the Remote provider, so the script Remote.Apply(n) appends n to Received;
        /// in the menus below, 1 marks a press and 0 a release.
        /// </summary>
        [MenuProvider("Remote")]
        public class Target
        {
            public readonly List<int> Received = new List<int>();

            [MenuAction("Apply")]
            public void Apply(int value) => Received.Add(value);
        }

        /// <summary>
        /// The callback side of the duplex channel: each recorded action script's id goes to a
        /// blocking queue the test waits on, and panel events are ignored.
        /// </summary>
        class Client : IAcwEventNotify<PanelEvents>, IActionScriptClientNotify
        {
            public readonly BlockingCollection<string> Scripts = new BlockingCollection<string>();
            public void OnActionRecorded(ActionScriptInformation script) => Scripts.Add(script.Id);
            public void OnEvent(PanelEvents id, AcwEventData eventData) { }
        }

        /// <summary>
        /// Wraps the given inputs in one main menu on the primary stack and loads it as a single
        /// stream. The name resolver returns null for every name, and FinishLoad runs once all
        /// menus are added.
        /// </summary>
        static MenuManager Load(string menus)
        {
            var manager = new MenuManager();
            var xml = "<weltezo.menus><mainMenu id='Main' stack='Primary'>" + menus + "</mainMenu></weltezo.menus>";
            manager.AddMenus(new Dictionary<string, Stream> { { "test.amx", new MemoryStream(Encoding.UTF8.GetBytes(xml)) } }, name => null);
            manager.FinishLoad();
            return manager;
        }

        [Fact]
        public void RemoteScriptRunsInThePanelsMenuContextAndCapturedInputReachesTheClient()
        {
            var manager = Load("<input id='Go'><events><event type='OnButtonDown'>Remote.Apply(2)</event></events></input>");
            var target = new Target();
            using (var provider = new ActionProvider())
            {
                provider.RegisterProvider(target);
                // The service's address setting (a host's App.config sets it; the test runner reads no application settings).
                var settings = typeof(RemoteActionScriptServer).Assembly.GetType("Weltezo.Titan.Controllers.Console.Properties.Settings");
                ((System.Configuration.ApplicationSettingsBase)settings.GetProperty("Default").GetValue(null))["actionScriptServerUrl"] = "net.tcp://localhost:18771/TitanPanel";
                // The address setting is made before the server is built and started; the client
                // then reaches the ActionScriptServer endpoint under that base.
                var server = new RemoteActionScriptServer { MenuSystem = manager, Provider = provider };
                server.StartServer();
                var client = new Client();
                var factory = new DuplexChannelFactory<IActionScript>(new InstanceContext(client), new NetTcpBinding(SecurityMode.None),
                    "net.tcp://localhost:18771/TitanPanel/ActionScriptServer");
                try
                {
                    var remote = factory.CreateChannel();
                    // The call has completed by the time it returns: Received already holds 5.
                    remote.ExecuteActionScript("Remote.Apply(5)");
                    Assert.Equal(new[] { 5 }, target.Received);
                    var apply = remote.GetActionScriptCommands().Single(c => c.Id == "Remote.Apply");
                    // Argument types are reported as Type.ToString, here System.Int32.
                    Assert.Equal(typeof(int).ToString(), apply.Arguments.Single().Type);

                    // Subscribing to CallRecorded lets captured input reach the client's callback.
                    server.Subscribe(PanelEvents.CallRecorded, client, new AcwAllowAllEventFilter(), "test", false);
                    remote.StartUserInputCapture();
                    // The press queues Remote.Apply(2) on the executor; FlushWorkQueue waits up to
                    // 5 s for it to run.
                    manager.InjectInput(MenuEventTypes.OnButtonDown, "Go", null, 0);
                    manager.Executor.FlushWorkQueue(TimeSpan.FromSeconds(5));
                    remote.StopUserInputCapture();
                    Assert.Equal(new[] { 5, 2 }, target.Received);
                    Assert.True(client.Scripts.TryTake(out var recorded, 5000));
                    // While capture was on, the injected input was recorded as a Menu.InjectInput
                    // script, with the null item argument written as an empty string.
                    Assert.Equal("Menu.InjectInput(\"OnButtonDown\",\"Go\",\"\",0)", recorded);
                    server.MenuSystem = null;
                    // Once the menu system is cleared, the server faults with a PanelException
                    // whose message names it.
                    var fault = Assert.Throws<FaultException<PanelException>>(() => server.ExecuteActionScript("Remote.Apply(1)"));
                    Assert.Contains("menu system", fault.Detail.Message);
                }
                finally
                {
                    // Abort tears the channels down without a graceful close.
                    factory.Abort();
                    server.StopServer();
                }
            }
        }

        [Fact]
        public void DmxLevelOverThresholdPressesThePanelButtonAndBelowReleasesIt()
        {
            var manager = Load("<input id='Go'><events><event type='OnButtonDown'>Remote.Apply(1)</event><event type='OnButtonUp'>Remote.Apply(0)</event></events></input>");
            var target = new Target();
            using (var provider = new ActionProvider())
            {
                provider.RegisterProvider(target);
                var mapping = new TriggerMapping { Enabled = true };
                // The trigger is stored under the key built from panel 2, port 1 and 5; the fired
                // events' panel, port and assignment must yield that same key.
                var key = DmxStimulusAdaptor.GetKey(2, 1, 5);
                mapping.AddTrigger(key, TriggerFactory.CreatePanelButtonTrigger(new DmxStimulusAdaptor(), "Go", "", 0, false, 128));
                // With threshold 128: 200 presses Go (1), 10 releases it (0) and 128 presses it
                // again (1), so a level equal to the threshold counts as over.
                foreach (var level in new[] { 200, 10, 128 })
                {
                    mapping.Fire(new DmxChangeEvent { PanelId = 2, PortIndex = 1, Address = new DmxAssignment(1, 4), RawLevel = level });
                    // Each event's button action is flushed before the next event fires, which
                    // keeps Received in firing order.
                    manager.Executor.FlushWorkQueue(TimeSpan.FromSeconds(5));
                }
                Assert.Equal(new[] { 1, 0, 1 }, target.Received);
            }
        }

        [Fact]
        public void MidiControlChangeOverThresholdPressesThePanelButtonBoundToItsController()
        {
            var manager = Load("<input id='Go'><events><event type='OnButtonDown'>Remote.Apply(1)</event><event type='OnButtonUp'>Remote.Apply(0)</event></events></input>");
            var target = new Target();
            using (var provider = new ActionProvider())
            {
                provider.RegisterProvider(target);
                var mapping = new TriggerMapping { Enabled = true };
                // Bound to controller 7 on channel 0 (the stimulus's keys run "MIDI: B0 07 64", "MIDI: B0 07", "MIDI: B0").
                var key = new MidiEvent { Command = new MidiCommand(1, 0, 0, MidiCommands.Continuous, new byte[] { 7, 100 }) }.Keys.ElementAt(1);
                mapping.AddTrigger(key, TriggerFactory.CreatePanelButtonTrigger(new MidiStimulusAdaptor(), "Go", "", 0, false, 64));
                // 100 is over the threshold of 64 and presses Go; 10 is under it and releases Go.
                // Both events carry controller 7 on channel 0, so both match the key.
                foreach (var value in new byte[] { 100, 10 })
                {
                    mapping.Fire(new MidiEvent { Command = new MidiCommand(1, 0, 0, MidiCommands.Continuous, new byte[] { 7, value }) });
                    manager.Executor.FlushWorkQueue(TimeSpan.FromSeconds(5));
                }
                Assert.Equal(new[] { 1, 0 }, target.Received);
            }
        }

        /// <summary>The playbacks' handle functions, as far as a handle is found by its console id.</summary>
        class PlaybackHandles : System.Runtime.Remoting.Proxies.RealProxy
        {
            /// <summary>
            /// Answers calls on IHandleFunctionProvider: GetHandleFromId returns the cue list when
            /// the id equals its TitanId, and every other call returns null.
            /// </summary>
            readonly CueListHandle cueList;
            public PlaybackHandles(CueListHandle cueList) : base(typeof(IHandleFunctionProvider)) { this.cueList = cueList; }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage message)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)message;
                var found = call.MethodName == "GetHandleFromId" && cueList.TitanId.Equals(call.GetArg(0)) ? cueList : null;
                // No out arguments; found is the call's return value.
                return new System.Runtime.Remoting.Messaging.ReturnMessage(found, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void HandleTriggerSavedAndLoadedAgainKeepsItsTargetHandle()
        {
            var handles = new HandleController(new MenuManager(), null, new DistributedPropertiesController(), null);
            var cueList = new CueListHandle("Playbacks", 0, 0, 2001);
            handles.RegisterHandleActionsController(typeof(CueListHandle), (IHandleFunctionProvider)new PlaybackHandles(cueList).GetTransparentProxy());
            var template = new TriggerActionTemplate { Id = "Fire", Type = TriggerTypes.Action, MacroScript = "Playbacks.PlayPlayback(targetHandle)" };
            // Range 0 to 255 with threshold 128; the template's macro names targetHandle, the
            // handle the reloaded trigger has to find again.
            var trigger = TriggerFactory.CreateHandleActionTrigger(new DmxStimulusAdaptor(), cueList, template, 0, 255, 128, false);
            // Clone runs only after the static factory holds this controller, whose proxy returns
            // the cue list. Assert.Same then shows the loaded trigger holds that very instance.
            TriggerFactory.HandleActionFactory.Handles = handles;
            // Clone saves the trigger and loads it again, as its mapping is stored with the show and read back.
            Assert.Same(cueList, ((TriggerHandleAction)trigger.Clone().Action).TargetHandle);
        }
    
        [Fact]
        public void SAcnFrameRaisesStimuliForItsOwnSlotsAndNoneForItsStartCode()
        {
            var stimuli = new BlockingCollection<SAcnChangeEvent>();
            // The stimulus event is static, so the handler is removed in finally; otherwise it
            // would keep firing in later tests.
            EventHandler<StimulusEventArgs> onStimulus = (sender, e) => stimuli.Add((SAcnChangeEvent)e.StimulusData);
            new MenuManager(); // a fresh menu executor: the controller registers its properties in it
            NetworkInputController.StimulusEvent += onStimulus;
            using (var input = new NetworkInputController())
            using (var sender = new UdpClient())
            {
                try
                {
                    // Joins universe 7 under the name Test; the packet below goes to that
                    // universe's multicast group on the default interface.
                    input.JoinSAcnUniverse("Test", 7);
                    var packet = new StreamingAcnDmxPacket();
                    packet.Framing.Universe = 7;
                    // Start code 0 and level 200 in slot 1; no other slots are sent.
                    packet.Dmx.Data = new byte[] { 0, 200 };
                    var data = packet.ToArray();
                    sender.Send(data, data.Length, new IPEndPoint(StreamingAcnSocket.GetUniverseAddress(7), StreamingAcnSocket.DefaultPort));
                    Assert.True(stimuli.TryTake(out var first, 10000));
                    // Waits half a second for any further stimuli. Every stimulus must be for slot
                    // 1, which the event reports as address 0.
                    Thread.Sleep(500);
                    // Slot 1 of universe 7 only: the start code is no level 0 at slot 512 of universe 6.
                    Assert.All(new[] { first }.Concat(stimuli), s => Assert.Equal((7, 0, 200), (s.Address.Universe, s.Address.Address, s.RawLevel)));
                }
                finally
                {
                    NetworkInputController.StimulusEvent -= onStimulus;
                }
            }
        }

        /// <summary>The panel decoder with its panel-service clients joined as ConnectToAcw joins them.</summary>
        class Decoder : PanelItemDecoder
        {
            /// <summary>A decoder registers its menu actions once a process (in the menu executor made last), so the tests share one.</summary>
            public static Decoder Shared => shared ?? (shared = new Decoder());
            /// <summary>
            /// Created on first use and kept for the process, so settings and mappings one test
            /// makes on it remain for the next.
            /// </summary>
            static Decoder shared;

            /// <summary>
            /// Subscribes before Connect, so the decoder's handlers are in place once the
            /// connection opens.
            /// </summary>
            public void JoinPanels(Panels panels) { AcwPanel = panels; AcwSubscribe(); panels.Connect(); }
            /// <summary>
            /// The UPS client is only attached and subscribed, not connected.
            /// </summary>
            public void JoinUps(Weltezo.Acw.UsbExpert.Ups.Ups ups) { AcwUpsPanel = ups; AcwUpsSubscribe(); }
        }

        [Fact]
        public void SignedKeyFromThePanelServiceRaisesKeyDownForTheMappedItemAndUnsignedKeyIsDropped()
        {
            RuntimeHelpers.RunClassConstructor(typeof(UsbExpertTests).TypeHandle);
            // A fresh key pair; its public half goes into the mapping as panel 41's signature key.
            AcwSigning.NewKey(out var privateKey, out var publicKey);
            var pressed = new BlockingCollection<PanelItemEventArgs>();
            EventHandler<PanelItemEventArgs> onKeyDown = (sender, e) => pressed.Add(e);
            var decoder = Decoder.Shared;
            {
                decoder.LoadItemMappingXml(new MemoryStream(Encoding.UTF8.GetBytes("<weltezo.panel><class name='Go'><button panelId='41' itemId='12' index='3'/></class>" +
                    "<signatures><panel id='41'>" + publicKey + "</panel></signatures></weltezo.panel>")));
                // The decoder listens on one Panels client, while the second client below sends
                // the presses as the panel would.
                decoder.JoinPanels(new Panels());
                var panel = new Panels();
                panel.Connect();
                PanelItemDecoder.KeyDown += onKeyDown;
                try
                {
                    panel.KeyPress(new List<KeyValue> { new KeyValue(41, 12, 1) });
                    // The unsigned press raises no KeyDown within 1 s.
                    Assert.False(pressed.TryTake(out _, 1000));
                    var signedKey = new KeyValue(41, 12, 1);
                    // OpenKey takes panel 41's private key, so Sign(41) can sign the key value.
                    AcwSigning.OpenKey(41, privateKey);
                    signedKey.Sign(41);
                    panel.KeyPress(new List<KeyValue> { signedKey });
                    Assert.True(pressed.TryTake(out var key, 20000));
                    Assert.Equal("Go", key.ItemName);
                    // The event carries the mapped class name and its index, not the panel's item
                    // id.
                    Assert.Equal(3, key.Index);
                }
                finally
                {
                    PanelItemDecoder.KeyDown -= onKeyDown;
                }
            }
        }

        [Fact]
        public void FaderLevelIsPublishedToTheMenuFromZeroToOne()
        {
            var menus = new MenuManager(); // a fresh menu executor: the decoder registers the fader's property in it
            // Set on the shared decoder, so it stays on for later tests.
            Decoder.Shared.PublishFaderLevelsToMenu = true;
            Decoder.Shared.LoadItemMappingXml(new MemoryStream(Encoding.UTF8.GetBytes("<weltezo.panel><class name='Master'><fader panelId='42' itemId='7' index='1'/></class></weltezo.panel>")));
            // A level of 1 is published as 1 under the property built from Panel.FaderLevel, the
            // class name and the index.
            Decoder.Shared.SetFaderLevel("Master", 1, 1f);
            Assert.Equal(1f, menus.Executor.GetProperty("Panel.FaderLevel.Master.1").Value);
        }

        /// <summary>The console's settings as a host gives them: each number one second, the rest their defaults.</summary>
        class ConsoleSettings : System.Runtime.Remoting.Proxies.RealProxy
        {
            public ConsoleSettings() : base(typeof(IConsoleSettingsProvider)) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage message)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)message;
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                // Int members answer 1000; other value types answer their default, such as false
                // or zero; void and reference types answer null. Property getters are method calls
                // too and are answered the same way.
                var value = type == typeof(int) ? 1000 : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void UpsOnBatteryCountsDownAndMainsBackLeavesThePastLossToAcknowledge()
        {
            var ups = new Weltezo.Acw.UsbExpert.Ups.Ups();
            Decoder.Shared.JoinUps(ups);
            new MenuManager(); // a fresh menu executor: the controllers register their properties in it
            var settings = new SettingsController((IConsoleSettingsProvider)new ConsoleSettings().GetTransparentProxy(), new DistributedPropertiesController());
            var controller = new UpsController(Decoder.Shared, settings, new TitanEngineController(), new EventLogController());
            // The UPS client's event interface is called directly, as the service's callback would
            // call it.
            var events = (Weltezo.Acw.UsbExpert.Contracts.IUpsEvents)ups;
            events.BatteryStatusChanged(new UpsBatteryInformation(1) { BatteryStatus = UpsBatteryState.OnBattery, BatteryTime = TimeSpan.FromMinutes(10) });
            Assert.Equal(UpsState.Warning, controller.Status);
            Assert.True(controller.PowerLost);
            // The battery reports ten minutes, yet the controller gives at most four minutes
            // remaining.
            Assert.True(controller.UpsTimeRemaining <= TimeSpan.FromMinutes(4));
            events.BatteryStatusChanged(new UpsBatteryInformation(1) { BatteryStatus = UpsBatteryState.Charging, BatteryTime = TimeSpan.FromMinutes(30) });
            Assert.Equal(UpsState.Ok, controller.Status);
            Assert.False(controller.PowerLost);
            // Back on mains the warning clears, but the past loss stays flagged for
            // acknowledgement.
            Assert.True(controller.NotifyPastPowerLoss);
        }

        [Fact]
        public void PulseOnceLedLightsForOneReadThenDecaysToItsStaticLevel()
        {
            var led = new BinaryLedState(new PanelItem(1, 3, "binaryLed"));
            // Level is read before State: this read returns 1 and leaves the LED decaying.
            led.State = LedState.FlashStates.PulseOnce;
            Assert.Equal(1, led.Level);
            Assert.Equal(LedState.FlashStates.Decaying, led.State);
            // After 1.1 s the LED reads 0 and reports the static state.
            Thread.Sleep(1100);
            Assert.Equal(0, led.Level);
            Assert.Equal(LedState.FlashStates.Static, led.State);
        }

        [Fact]
        public void CsvReportOfTheMenuActionListsTheShowsFixturesAndGroups()
        {
            // The remote's session over the emulator (internal to 017); the panel manager names the show's section.
            var session = (ISessionConnection)Activator.CreateInstance(typeof(RemotePanelManager).Assembly.GetType("Weltezo.Remote.TitanEmulatorSession"), true);
            session.SectionName = "Main";
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Button down selects a device folder inside a new temp directory; button up generates
            // the CSV report.
            var manager = Load("<input id='Report'><events><event type='OnButtonDown'>Reports.SelectDevice(\"LocalDevice/" + dir + "\")</event>" +
                "<event type='OnButtonUp'>Reports.GenerateReport(\"CSV\", true, false, false, false, false, true)</event></events></input>");
            var settings = new SettingsController((IConsoleSettingsProvider)new ConsoleSettings().GetTransparentProxy(), new DistributedPropertiesController());
            const string key = @"HKEY_CURRENT_USER\Software\Weltezo\Titan";
            // The current ShowData value is kept so that finally can restore it, or delete the
            // value when none existed before.
            var showData = Microsoft.Win32.Registry.GetValue(key, "ShowData", null);
            // Reports go beside the show data where that is on the selected device.
            Microsoft.Win32.Registry.SetValue(key, "ShowData", Path.Combine(dir, "ShowData"));
            using (var reports = new ReportsController(session, settings))
            {
                try
                {
                    session.FullConnect();
                    manager.InjectInput(MenuEventTypes.OnButtonDown, "Report", null, 0);
                    // The job ends by opening the folder in the desktop's shell, which a machine without one refuses.
                    var opened = Record.Exception(() => manager.InjectInput(MenuEventTypes.OnButtonUp, "Report", null, 0));
                    // Either no exception or one whose base is a Win32Exception passes.
                    Assert.True(opened == null || opened.GetBaseException() is System.ComponentModel.Win32Exception, opened?.ToString());
                    // The report goes into a single new folder under the directory's Reports
                    // folder.
                    var folder = Directory.GetDirectories(Path.Combine(dir, "Reports")).Single();
                    Assert.Equal(new[] { "Fixtures.csv", "Groups.csv", "ShowInfo.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
                    var fixtures = File.ReadAllLines(Path.Combine(folder, "Fixtures.csv"));
                    // A header line plus one line for each of the emulator show's three spots.
                    Assert.Equal(4, fixtures.Length);
                    Assert.StartsWith("\"FixtureNumber\",\"Name\",\"Manufacturer\",\"Mode\",\"ShortName\",\"Legend\",\"IconId\",\"Address\",\"Universe\"", fixtures[0]);
                    Assert.StartsWith("\"2\",\"Spot\",\"Acme\",\"Basic\",\"Spot\",\"Spot 2\",\"0\",\"4\",\"1\"", fixtures[2]);
                    // The show's one group holds all three spots.
                    Assert.Equal(new[] { "\"GroupNumber\",\"Legend\",\"Location\",\"IconId\",\"MasterType\",\"MasterLevel\",\"MasterScale\",\"Fixtures\"",
                        "\"\",\"All Spots\",\", 1.001\",\"0\",\"ScaleMaster\",\"100%\",\"1\",\"Spot (1, 2, 3)\"" }, File.ReadAllLines(Path.Combine(folder, "Groups.csv")));
                    // ShowInfo reports the emulator assembly's version.
                    Assert.Contains("Software Version: " + typeof(EmulatorHub).Assembly.GetName().Version, File.ReadAllLines(Path.Combine(folder, "ShowInfo.txt")));
                }
                finally
                {
                    // The registry value and the temp directory are restored even when an
                    // assertion fails.
                    if (showData == null) Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Weltezo\Titan", true).DeleteValue("ShowData");
                    else Microsoft.Win32.Registry.SetValue(key, "ShowData", showData);
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
                }
            }
        }

        [Fact]
        public void ArenaPanelMapOpensItsTouchScreenAndItsFirstMenuPlacesThePromptAndSoftkeysThere()
        {
            // PanelManager.Start reads both from the Arena's own assembly, then builds the handle groups and opens the
            // map's WPF screens; FinishLoad enters the primary stack's main menu.
            var arena = System.Reflection.Assembly.Load("Arena");
            var menus = new MenuManager();
            // The shared decoder reads the panel map from the Arena assembly, and exactly one WPF
            // screen results.
            Decoder.Shared.LoadItemMappingXml(arena);
            var screen = (ScreenPanelItem)Assert.Single(Decoder.Shared.WpfScreens);
            // Assert.Subset takes the superset first, so the three groups must be among the handle
            // groups, which may hold more.
            Assert.Subset(new HashSet<string>(Decoder.Shared.HandleGroups.Keys), new HashSet<string> { "Playbacks", "Timeline", "Presets" });
            // The layout plugin is registered before the menus load, so the current menu carries
            // its layout extension.
            menus.PluginManager.RegisterPlugin(new LayoutMenuPlugin());
            menus.LoadMenusFromAssembly(arena, new[] { arena, typeof(MenuManager).Assembly });
            menus.FinishLoad();
            Assert.Equal("Arena.MainMenu", menus.PrimaryStack.CurrentMenuId);
            var layouts = (LayoutMenuExtension)menus.PrimaryStack.CurrentMenu.Extensions[typeof(LayoutMenuPlugin)];
            // Flattens a layout into its control types: a control gives its own type, an area its
            // contents for the screen's group and index, and a set each of its areas in turn;
            // anything else gives nothing.
            IEnumerable<string> Controls(ScreenLayoutSection section) =>
                section is ScreenLayoutControl control ? new[] { control.ControlType } :
                section is ScreenLayoutArea area ? Controls(area.GetContents(layouts, screen.Group, screen.Index)) :
                section is ScreenLayoutSet set ? set.GetAreas(layouts, screen.Group, screen.Index).SelectMany(Controls) : new string[0];
            // The main menu's layout for this screen holds the prompt, then the softkeys, in that
            // order.
            Assert.Equal(new[] { "Prompt", "SoftKeyMenuView" }, Controls(layouts.GetLayout(screen.Group, screen.Index)));
        }
    }
}
