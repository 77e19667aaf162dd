/*
 * Tests against the in-process Titan emulator. Some call an EmulatorHub's services directly after
 * it starts and loads its bundled simple show. One drives an Android remote panel manager
 * connected to the emulator through its controllers. The hub tests cover the simple show's
 * fixtures, groups, palettes and playbacks, as well as firing, releasing, locating into a
 * programmer, reloading shows and the rules for ids and user numbers. The remote test waits for
 * the show to load, then works through playbacks, the command line, fixture info, programmer
 * selection and fixture-order editing in one sequence, because each step relies on the connection
 * made at its start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Show;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Remote;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.TitanEmulator;
using Xunit;

namespace Weltezo.Tests
{
    [Collection("Menu system")]
    public class EmulatorTests
    {
        /// <summary>
        /// One panel id is used for every call, so the programmers and playbacks a test asks for
        /// belong to the same panel.
        /// </summary>
        private static readonly AcwClientId Panel = new AcwClientId("panel-1");

        /// <summary>
        /// As 017's TitanEmulatorSession connects: Start, the simple show, then the hub's services.
        /// </summary>
        private static EmulatorHub Connect()
        {
            // Start runs before LoadSimpleShow. The tests then use the simple show's ids: fixtures
            // 1001 to 1003, playback 2001, palette 2002 and group 3001.
            var hub = new EmulatorHub();
            hub.Start();
            hub.LoadSimpleShow();
            return hub;
        }

        [Fact]
        public void SimpleShowListsFixturesFiresAPlaybackAndLocatesInTheProgrammer()
        {
            var hub = Connect();

            // The ids are sorted because the order in which Fixtures returns them is not part of
            // the check.
            Assert.Equal(new[] { 1001, 1002, 1003 }, hub.Fixtures.Fixtures.Select(f => f.Id).OrderBy(id => id));
            // User number 2 maps to fixture id 1002.
            Assert.Equal(1002, hub.Fixtures.GetFixtureFromUserNumber(new AcwUserNumber(2)).Id);
            Assert.Equal("All Spots", hub.Groups.GetGroup(3001).Legend);
            Assert.Equal("Centre", hub.PaletteLibrary.GetPalette(2002).Legend);

            LiveStateChangedEventArgs live = null;
            // Keeps the last LiveStateChanged raised, so the state after Play can be checked.
            hub.PlaybackEvents.LiveStateChanged += (s, e) => live = e;
            hub.LivePlayback.Play(2001, -1f, AcwOutputStream.Live, Panel);
            Assert.Equal(new[] { 2001 }, hub.LivePlayback.LivePlaybacks);
            // The event carries exactly one playback info, in state Running.
            Assert.Equal(LivePlaybackStates.Running, live.LivePlaybackInfo.Single().State);
            // Release returns true and removes 2001 from the live list.
            Assert.True(hub.CueLibrary.ReleasePlayback(2001, 0, false, AcwRecordMask.All, false, false, AcwOutputStream.Live, default(AcwDefaultPlaybackPriorities), Panel));
            Assert.Empty(hub.LivePlayback.LivePlaybacks);

            // The panel's live programmer, passed to locate and to the programmer-fixture query.
            var programmer = hub.Programmer.GetPanelProgrammerPlaybacks(Panel).LiveProgrammer;
            ControlChangedEventArgs changed = null;
            hub.FixtureEvents.ControlChanged += (s, e) => changed = e;
            // Locating 1001 brings its bright control to full (scaled 1, displayed 100) and raises
            // ControlChanged for that fixture alone; 1002 stays at 0.
            hub.Programmer.LocateFixtures(Panel, new[] { new AcwFixtureLocation(1001) }, AcwRecordMask.All, AcwLocateMode.Normal, programmer);
            Assert.Equal(new[] { 1001 }, hub.Programmer.GetProgrammerFixtures(programmer));
            var dimmer = hub.Fixtures.GetFixtureControl(1001, (int)AcwFixtureControl.Bright);
            Assert.Equal(1f, dimmer.LiveLevel.RangeValue.ScaledValue);
            Assert.Equal(100f, dimmer.LiveLevel.RangeValue.DisplayValue);
            Assert.Equal(1001, changed.FixtureControls.Single().FixtureId);
            Assert.Equal(0f, hub.Fixtures.GetFixtureControl(1002, (int)AcwFixtureControl.Bright).LiveLevel.RangeValue.ScaledValue);
        }

        [Fact]
        public void ProgrammerPlaybackStepsThroughItsCueAndCueLookupFindsItsPlayback()
        {
            var hub = Connect();
            var programmer = hub.Programmer.GetPanelProgrammerPlaybacks(Panel).LiveProgrammer;
            // A second request returns the same PlaybackId, so the panel keeps one live
            // programmer.
            Assert.Equal(programmer.PlaybackId, hub.Programmer.GetPanelProgrammerPlaybacks(Panel).LiveProgrammer.PlaybackId);
            // The programmer's cue is found in the cue library by its id.
            Assert.Equal(programmer.CueId, hub.CueLibrary.GetPlaybackCue(0, programmer.CueId).Id);

            // Fired twice, the programmer still shows its own cue as its only active cue and as
            // its live cue.
            hub.LivePlayback.FireNextCue(programmer.PlaybackId, AcwOutputStream.Live, Panel);
            hub.LivePlayback.FireNextCue(programmer.PlaybackId, AcwOutputStream.Live, Panel);
            var state = hub.LivePlayback.LiveState(programmer.PlaybackId, AcwOutputStream.Live);
            Assert.Equal(new[] { programmer.CueId }, state.ActiveCues);
            Assert.Equal(programmer.CueId, state.LiveCue);
        }

        [Fact]
        public void ReconnectAndReloadStartFromTheNewShow()
        {
            var hub = Connect();
            // Renumbers group 3001 to 7 so the reload below can show that the change is gone.
            hub.Groups.SetGroupUserNumber(default(AcwTransactionToken), 3001, new AcwUserNumber(7));
            Assert.True(hub.Groups.DoesUserNumberExist(new AcwUserNumber(7)));

            // FullConnect after Disconnect runs Start and the show again on the same hub.
            hub.Start();
            // Programmers are requested between two loads, so the check below shows they come from
            // the show loaded last.
            hub.LoadSimpleShow();
            hub.Programmer.GetPanelProgrammerPlaybacks(Panel);
            hub.LoadSimpleShow();
            Assert.Equal(3, hub.Fixtures.Fixtures.Count);
            // A repeated load leaves one model mode, not one per load.
            Assert.Single(hub.Fixtures.FixtureModelModes);
            Assert.False(hub.Groups.DoesUserNumberExist(new AcwUserNumber(7)));
            // a panel asks for its programmers again when a show is loaded: they are the new show's
            Assert.True(hub.CueLibrary.PlaybackExists(hub.Programmer.GetPanelProgrammerPlaybacks(Panel).LiveProgrammer.PlaybackId));

            var show = "<ShowData><IDPool ID='1001' /><FixtureInfo><FixtureTypes /><FixtureData /></FixtureInfo><Playbacks><Playback ID='1001' Type='1' /></Playbacks><Groups /><acw.sections /></ShowData>";
            // LoadShow replaces the simple show: no fixtures remain, and playback 2001 is gone
            // while 1001 exists.
            hub.LoadShow(new MemoryStream(Encoding.UTF8.GetBytes(show)));
            Assert.Empty(hub.Fixtures.Fixtures);
            Assert.True(hub.CueLibrary.PlaybackExists(1001));
            Assert.False(hub.CueLibrary.PlaybackExists(2001));

            // an attribute without a power-on value loads, its levels at their start
            var simple = new StreamReader(typeof(EmulatorHub).Assembly.GetManifestResourceStream("Weltezo.TitanEmulator.TestShow.simpleshow.xml")).ReadToEnd();
            // Fixture 1001's bright control then reads 0.
            hub.LoadShow(new MemoryStream(Encoding.UTF8.GetBytes(simple.Replace(" PowerOn=\"1:0\"", ""))));
            Assert.Equal(0f, hub.Fixtures.GetFixtureControl(1001, (int)AcwFixtureControl.Bright).LiveLevel.RangeValue.ScaledValue);
        }

        [Fact]
        public void IdsAndUserNumbersFollowTheirRules()
        {
            var hub = Connect();
            // 1 to 3 are taken, 4 is free; a show id not listed in its IDPool is a corrupt show.
            Assert.Equal(new AcwUserNumber(4), hub.Fixtures.GetNextAvailableFixtureNumber(new AcwUserNumber(1)));
            // Unknown user number 9 is dropped and the request order is kept: 3 and 1 give 1003
            // and 1001.
            Assert.Equal(new[] { 1003, 1001 }, hub.Fixtures.GetFixtureIdsFromUserNumbers(new[] { 3, 9, 1 }.Select(n => new AcwUserNumber(n)).ToList()));
            Assert.Equal(FixtureExists.False, hub.Fixtures.DoesFixtureExist(5));
            // After 1, the next free palette number is 2 with true and 0 with false.
            Assert.Equal(new AcwUserNumber(2), hub.PaletteLibrary.GetNextFreeUserNumber(new AcwUserNumber(1), true));
            Assert.Equal(new AcwUserNumber(0), hub.PaletteLibrary.GetNextFreeUserNumber(new AcwUserNumber(1), false));

            var show = "<ShowData><IDPool ID='1001' /><FixtureInfo><FixtureTypes /><FixtureData /></FixtureInfo><Playbacks><Playback ID='1002' Type='1' /></Playbacks><Groups /><acw.sections /></ShowData>";
            // Playback 1002 is not listed in the IDPool, which holds only 1001, so the load
            // throws.
            Assert.Throws<System.IndexOutOfRangeException>(() => hub.LoadShow(new MemoryStream(Encoding.UTF8.GetBytes(show))));
        }

        /// <summary>The Android remote's panel manager without its screen and device (the host's part).</summary>
        class Remote : AndroidRemote.AndroidPanelManager
        {
            /// <summary>
            /// The screen and device hooks do nothing, the hardware id is fixed, and a plain icon
            /// controller is created, so the manager runs without Android UI.
            /// </summary>
            protected override void StartScreenManager() { }
            protected override void StopScreens() { }
            protected override string GetHardwareIdentifier() { return "test"; }
            protected override void CreateIconController() { Icons = new AndroidRemote.AndroidIconController(); }
            /// <summary>
            /// These properties expose protected controllers so the test can drive them.
            /// </summary>
            public ShowController ShowControl => Show;
            public PlaybackController PlaybackControl => Playbacks;
            public CommandController CommandLine => Commands;
            public ITitanSession Session => Titan.Session;
            public FixtureSelectionController SelectionControl => Selection;
            public FixtureController FixturesControl => Fixtures;
        }

        [Fact]
        public void RemoteControllersGoRaiseKillAndNudgeLevelsOnTheEmulator()
        {
            // as the app's main activity starts it
            ExceptionManager.Initialise();
            var remote = new Remote();
            Assert.True(remote.Start());
            remote.ConnectToEmulator();
            // Connecting and loading the show go on in the background; the loop below polls every
            // 50 ms, for up to 10 s, until the show is Loaded and has a name.
            var wait = Stopwatch.StartNew();
            while ((remote.ShowControl.LoadState != LoadStates.Loaded || remote.ShowControl.ShowName == "") && wait.ElapsedMilliseconds < 10000) Thread.Sleep(50);
            Assert.Equal("simpleshow", remote.ShowControl.ShowName);
            // These emulator clients read back the state that the controllers set.
            var live = remote.Session.GetClient<ILivePlayback>().Client;
            var fixtures = remote.Session.GetClient<IFixtures>().Client;
            // The A/B output stream of the programmers, on which live states are read.
            var stream = remote.PlaybackControl.Programmers.ABOutputStream;

            var cueList = new CueListHandle("Playbacks", 0, 0, 2001);
            remote.PlaybackControl.CueLists.PlayPlayback(cueList);
            // live before its first cue, then Go fires that (the show's cue list holds none: cue 0)
            var state = live.LiveState(2001, stream);
            Assert.Equal(LivePlaybackStates.Running, state.State);
            Assert.Equal(0, state.LiveCue);
            remote.PlaybackControl.KillPlayback(cueList);
            Assert.Equal(LivePlaybackStates.Stopped, live.LiveState(2001, stream).State);

            // Played at an absolute level of 0.5, which the live state reports back.
            remote.PlaybackControl.PlayPlayback(cueList, LevelAdjust.Absolute(0.5f), 0.05f);
            state = live.LiveState(2001, stream);
            Assert.Equal(LivePlaybackStates.Running, state.State);
            Assert.Equal(0.5f, state.Level);
            remote.PlaybackControl.KillPlayback(cueList);
            // Kill leaves no live playbacks.
            Assert.Empty(live.LivePlaybacks);

            // The first command sets fixtures 1 and 2 to 0.5. The second adds 0.1 to fixtures 1 to
            // 3: 0.5 + 0.1 = 0.6 for 1 and 2, and 0 + 0.1 = 0.1 for 3.
            remote.CommandLine.RunCommand("1 THRU 2 @ 50");
            remote.CommandLine.RunCommand("1 THRU 3 @ +10");
            Assert.Equal(new[] { 0.6f, 0.6f, 0.1f }, new[] { 1001, 1002, 1003 }.Select(id => fixtures.GetFixtureControl(id, (int)AcwFixtureControl.Bright).LiveLevel.RangeValue.ScaledValue));
            // a stale fixture's info, got with no options, comes as it is and is refreshed in the background
            var spot = remote.CommandLine.Fixtures.GetFixtureInfo(1001, GetInfoOptions.None);
            spot.FixtureInfo = null;
            spot.Stale = true;
            // The cached object itself is returned, not a replacement.
            Assert.Same(spot, remote.CommandLine.Fixtures.GetFixtureInfo(1001, GetInfoOptions.None));
            // Polls for up to 5 s until the background refresh fills FixtureInfo again.
            wait.Restart();
            while (spot.FixtureInfo == null && wait.ElapsedMilliseconds < 5000) Thread.Sleep(50);
            Assert.Equal(1001, spot.FixtureInfo?.Id);

            // the chase wheels, turned while no chase is connected, leave things as they are
            remote.PlaybackControl.Chases.IncrementSpeed(1f, 1f);
            remote.PlaybackControl.Chases.IncrementCrossFade(1f, 1f);
            // Append Cue on a handle that is not a stepped playback passes the event on
            Assert.Equal(EventPropergation.UnHandled, remote.PlaybackControl.AppendCue(new PaletteHandle("Palettes", 0, 0, 2002)));
            // the controllers the remote leaves unset (Profiles, Users...) are skipped by the wait
            Assert.True(remote.WaitForControllers(5000));
            // a shell check leaves the shell's mutex free for the next one, on any thread
            Assert.False(remote.IsTitanShellRunning());
            var shellRunning = true;
            // A second check on another thread must also report no shell; a mutex left held by the
            // test thread would make it read true.
            var check = new Thread(() => shellRunning = remote.IsTitanShellRunning());
            check.Start();
            check.Join();
            Assert.False(shellRunning);

            // a programmer never switched to before has no selection of its own to restore or merge with
            var programmers = remote.PlaybackControl.Programmers;
            programmers.SetCurrentProgrammer(programmers.BlindProgrammerIds, CopySelectionType.RestorePreviousSelection);
            programmers.SetCurrentProgrammer(programmers.ABProgrammerIds, CopySelectionType.MergeBothSelections);
            // Both switches succeed, and the A/B programmer ends up current.
            Assert.Equal(programmers.ABProgrammerIds, programmers.CurrentProgrammerIds);
            // a selection copied and shifted to another programmer is restored unshifted to the one it left (on the palette's
            // selection: the programmer's own also sends its edit fixtures, which the emulator does not take)
            var palette = (ProgrammerSelectionEditor)typeof(PaletteController).GetProperty("UpdatePaletteSelection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(remote.PlaybackControl.Palettes);
            // Invokes the non-public OnProgrammerChanged by reflection with a Select change built
            // by hand, giving the target, the previous programmer and the copy type.
            Action<AcwProgrammerIdPair, AcwProgrammerIdPair, CopySelectionType> change = (to, from, copy) => typeof(ProgrammerSelectionEditor).GetMethod("OnProgrammerChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(palette, new object[] { programmers, new ProgrammerChangedEventArgs { ChangeType = ProgrammerChangeEventTypes.Select, Programmer = to, PreviousProgrammer = from, CopySelectionType = copy } });
            // Selects 1002 and 1003 at X positions 1 and 2.
            palette.SelectFixturesWithTitanIds(new[] { new AcwFixtureLocation(1002, 1, 0), new AcwFixtureLocation(1003, 2, 0) }, new SelectionPattern());
            change(programmers.BlindProgrammerIds, programmers.ABProgrammerIds, CopySelectionType.CopyAndShiftSelection);
            // Copy and shift moves the selection to start at 0, so positions 1 and 2 become 0 and
            // 1.
            Assert.Equal(new[] { 0f, 1f }, palette.FullSelection.GetSelectedItemsLocations().Select(l => l.XPosition));
            change(programmers.ABProgrammerIds, programmers.BlindProgrammerIds, CopySelectionType.RestorePreviousSelection);
            // Back on A/B, the selection is restored at 1 and 2, not at the shifted positions.
            Assert.Equal(new[] { 1f, 2f }, palette.FullSelection.GetSelectedItemsLocations().Select(l => l.XPosition));

            // the fixture order editor, active on a cue, shows the step of the cue chosen next
            var cueLibrary = remote.Session.GetClient<ICueLibrary>().Client;
            // Each programmer cue gets one fixture, 1001 for blind and 1002 for A/B, so the step
            // shows which cue is in context.
            cueLibrary.GetPlaybackCue(0, programmers.BlindProgrammerIds.CueId).FixturesInThisCue.Add(new AcwFixtureLocation(1001, 0, 0));
            cueLibrary.GetPlaybackCue(0, programmers.ABProgrammerIds.CueId).FixturesInThisCue.Add(new AcwFixtureLocation(1002, 0, 0));
            var cues = new PlaybackCueSelectionEditor("Playbacks.Editor.CueSelection", remote.FixturesControl, remote.PlaybackControl.CueController, null);
            var order = new PlaybackFixtureOrderEditor(remote.Handles, remote.FixturesControl, remote.PlaybackControl,
                new Titan.Controllers.CueFixtureSelectionEditor("Playbacks.Editor.Selection", remote.Handles, remote.FixturesControl, remote.PlaybackControl, null), cues, remote.SelectionControl);
            // The step selection is made the context selection by name, then read back as the
            // editor whose FullSelection is checked.
            remote.SelectionControl.SetContextSelection("PlaybackFixtureOrderStep");
            var step = (SelectionEditorBase)remote.SelectionControl.ContextSelection.Selection;
            cues.SetContextCue(remote.PlaybackControl.CueController.GetHandle(programmers.BlindProgrammerIds.PlaybackId, programmers.BlindProgrammerIds.CueId));
            // Activating the order editor fills the step from the context cue, the blind one.
            order.Active = true;
            Assert.Equal(new[] { 1001 }, step.FullSelection.Select(h => h.FixtureId));
            // Changing the context cue refills the step while the editor stays active.
            cues.SetContextCue(remote.PlaybackControl.CueController.GetHandle(programmers.ABProgrammerIds.PlaybackId, programmers.ABProgrammerIds.CueId));
            Assert.Equal(new[] { 1002 }, step.FullSelection.Select(h => h.FixtureId));
            // Shuts down the remote started at the beginning of the test.
            remote.Stop();
        }
    }
}
