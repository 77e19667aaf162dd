using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidRemote;
using AndroidRemote.Controls.HandleGrid;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Show;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Screens.Droid.Layout;
using Weltezo.Titan.Controllers;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>The remote's panel manager registers its menu providers in the shared executor, and its screen manager the process's control factories.</summary>
    [Collection("Menu system")]
    public class AndroidRemoteTests
    {
        class Launcher : MainActivity
        {
            public static AndroidPanelManager Manager { get { return panelManager; } }
        }

        [Fact]
        public void RemoteConnectsToTheEmulatorAndSetsTheSelectedFixturesFromItsWheel()
        {
            // the host: the test thread is the UI thread, then it launches the app's main activity
            Looper.PrepareMainLooper();
            DroidScreenManager.ControlFactory.Clear();
            var activity = Activity.Launch(typeof(Launcher), null);
            var manager = Launcher.Manager;
            Assert.IsType<AndroidExceptionManager>(ExceptionManager.Manager);
            Assert.Same(manager.MainScreen, ((ViewGroup)activity.ContentView).GetChildAt(1));

            void RunUntil(Func<bool> done)
            {
                var wait = Stopwatch.StartNew();
                while (!done() && wait.ElapsedMilliseconds < 10000)
                {
                    Looper.MainLooper.RunPending();
                    Thread.Sleep(50);
                }
            }

            // the menus load in the background, then the connection menu shows its softkeys; its key connects to the emulator
            RunUntil(() => manager.MainScreen.FindViewById(Resource.Id.softkeyButton) != null);
            var key = manager.MainScreen.FindViewById<Button>(Resource.Id.softkeyButton);
            Assert.Equal("Emulator", key.Text);
            // the controllers load the emulator's show with no error logged, and the key's script moves to the fixtures menu
            var errors = new List<Exception>();
            bool loading = false;
            EventHandler<ExceptionRecordedArgs> record = (s, e) =>
            {
                loading |= e.Message == "Starting loading show";
                if (e.SeverityLevel <= TraceEventType.Warning) errors.Add(e.Exception);
            };
            ExceptionManager.Manager.ExceptionRecorded += record;
            key.PerformClick();
            var state = manager.MenuSystem.Executor.GetProperty("Titan.StartState");
            var load = manager.MenuSystem.Executor.GetProperty("Show.LoadState");
            RunUntil(() => loading && !LoadStates.Loading.Equals(load.Value) && manager.MainScreen.FindViewById(Resource.Id.content) != null);
            Assert.Equal(TitanEngineController.StartupStates.OfflineMode, state.Value);
            Assert.Equal(LoadStates.Loaded, load.Value);
            Assert.Equal("Remote.FixturesMenu", manager.MenuSystem.PrimaryStack.CurrentMenuId);
            Assert.Equal("Playbacks", manager.MainScreen.FindViewById<Button>(Resource.Id.softkeyButton).Text);
            // before any playback column filter is chosen, the column menu highlights no column and the update action writes nothing
            Assert.DoesNotContain((List<MenuItem>)manager.MenuSystem.Executor.GetScript("PlaybackView.GetFilterColumnsVisibility").Run(), item => item.Highlight);
            manager.MenuSystem.Executor.GetScript("PlaybackView.UpdateFilter").Run();

            // the handle grid holds the show's spots (the panel map's Fixtures group); two taps select two of them
            var grid = manager.MainScreen.FindViewById<GridView>(Resource.Id.content);
            RunUntil(() => ((HandleBaseView)grid.GetChildAt(2))?.BoundHandle?.Legend == "Spot 3");
            Assert.Equal(new[] { "Spot 1", "Spot 2", "Spot 3" }, new[] { 0, 1, 2 }.Select(i => ((HandleBaseView)grid.GetChildAt(i)).BoundHandle.Legend));
            grid.PerformItemClick(grid.GetChildAt(0), 0, 0);
            grid.PerformItemClick(grid.GetChildAt(1), 1, 1);
            var title = manager.MainScreen.FindViewById<TextView>(Resource.Id.AttributeTitle);
            var value = manager.MainScreen.FindViewById<TextView>(Resource.Id.MidSectionLabel);
            RunUntil(() => title.Text == "Dimmer");

            // a swipe up the first wheel raises the dimmer of both in the emulator's programmer, and the wheel shows it
            void Swipe()
            {
                value.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 100, 0));
                value.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, 0, 0, 0));
                value.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, 0));
            }
            Swipe();
            RunUntil(() => value.Text == "Dimmer\n50%");
            Assert.Equal("Dimmer\n50%", value.Text);
            var fixtures = ((TitanEngineController)manager.MenuSystem.Executor.GetProperty("Session.Controller").Value).Session.GetClient<IFixtures>().Client;
            Func<string, IEnumerable<float?>> levels = name => new[] { 1001, 1002, 1003 }.Select(id => fixtures.GetFixtureControls(id, AcwRecordMask.All).Single(c => c.Name == name).ProgrammerLevel?.RangeValue?.DisplayValue);
            Assert.Equal(new float?[] { 50f, 50f, 0f }, levels("Dimmer"));

            // the Position key puts Pan and Tilt on the wheels; a swipe on Pan moves both spots' Pan and leaves their Dimmer; the Intensity key brings Dimmer back
            var keys = manager.MainScreen.FindViewById(Resource.Id.softkeyButton).Parent.Parent.Parent;
            Func<string, Button> softkey = caption => Enumerable.Range(0, keys.ChildCount).Select(i => keys.GetChildAt(i).FindViewById<Button>(Resource.Id.softkeyButton)).Single(b => b.Text == caption);
            Func<int, string> wheel = i => value.Parent.Parent.Parent.Parent.GetChildAt(i).FindViewById<TextView>(Resource.Id.AttributeTitle).Text;
            softkey("Position").PerformClick();
            RunUntil(() => wheel(0) == "Pan" && wheel(1) == "Tilt");
            Assert.Equal(new[] { "Pan", "Tilt" }, new[] { wheel(0), wheel(1) });
            Swipe();
            RunUntil(() => value.Text == "Pan\n100%");
            Assert.Equal(new float?[] { 100f, 100f, 50f }, levels("Pan"));
            Assert.Equal(new float?[] { 50f, 50f, 0f }, levels("Dimmer"));
            // the attribute pairs menu at a stride of one offers each attribute of each bank once
            var pairs = (List<MenuItem>)manager.MenuSystem.Executor.GetScript("Programmer.Editor.Fixtures.AttributePairsMenuList").Run(1);
            Assert.Equal(new[] { "Dimmer\n", "Pan\n", "Tilt\n" }, pairs.Select(p => p.Caption.Caption));
            softkey("Intensity").PerformClick();
            RunUntil(() => value.Text == "Dimmer\n50%");
            Assert.Equal("Dimmer\n50%", value.Text);
            ExceptionManager.Manager.ExceptionRecorded -= record;
            Assert.Empty(errors);

            // a recreated activity (turned screen) gets a new main screen from the same panel manager
            var again = Activity.Launch(typeof(Launcher), null);
            Assert.Same(manager, Launcher.Manager);
            Assert.Same(manager.MainScreen, ((ViewGroup)again.ContentView).GetChildAt(1));
            Assert.NotSame(((ViewGroup)activity.ContentView).GetChildAt(1), manager.MainScreen);
            Looper.MainLooper.RunPending();
        }
    }
}
