using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidRemote;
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
        public void RemoteStartsAndConnectsToTheEmulator()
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
            // the controllers load the emulator's show with no error logged (the wheel controller's reads of timeline and
            // master properties, which the remote's controllers do not register, aside)
            var errors = new List<Exception>();
            bool loading = false;
            EventHandler<ExceptionRecordedArgs> record = (s, e) =>
            {
                loading |= e.Message == "Starting loading show";
                if (e.SeverityLevel <= TraceEventType.Warning && !(e.Exception is ObvolinPropertyException)) errors.Add(e.Exception);
            };
            ExceptionManager.Manager.ExceptionRecorded += record;
            key.PerformClick();
            var state = manager.MenuSystem.Executor.GetProperty("Titan.StartState");
            var load = manager.MenuSystem.Executor.GetProperty("Show.LoadState");
            RunUntil(() => loading && !LoadStates.Loading.Equals(load.Value));
            ExceptionManager.Manager.ExceptionRecorded -= record;
            Assert.Equal(TitanEngineController.StartupStates.OfflineMode, state.Value);
            Assert.Equal(LoadStates.Loaded, load.Value);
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
