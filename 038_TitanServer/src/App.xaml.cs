using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Weltezo.Titan;
using Weltezo.Acw.Titan;
#if WINDOWS
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
#endif
using System.Diagnostics;
using System.Reflection;
using Weltezo.General.ExceptionHandling;
using Weltezo.TitanMedia;
using Weltezo.TitanMedia.Test;
using Mono.Options;

namespace TitanServer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region DLLImports

        [DllImport("kernel32.dll", ExactSpelling = true)]
        static extern bool AttachConsole(int processId);

        #endregion

        #region Notify Change

        private const int WM_CLOSE = 0x10;
        private const int WM_QUERYENDSESSION = 0x11;
        private const int WM_ENDSESSION = 0x16;
        
        #endregion
        
        int deskTypeOverride = 0;
        TitanKickStarter titan;
        AiServerSandbox titanMedia;
        #region Exception Variables
        string pipeUrlPrefix = string.Empty;
        int tcpPortNumber = -1;
        int deviceId = -1;
        #endregion

        #region IpVariables
		System.Guid acnGuid = Guid.Empty;
        #endregion

        /// <summary>
        /// Unit testing mode, inhibits the sampling threads.
        /// </summary>
        bool testMode = false;

        string showPath;

        /// <summary>
        /// If set to true automatically loads the shutdown file.
        /// </summary>
		bool newShow = false;

        ShowTraceSource traceSource;

		bool securityCheck = false;

        #region Startup

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        /// <remarks>
        /// Note: this has to be done in here as the XAML files are apparently latent, so can't be used prior to something in the base Application class.
        /// </remarks>
        [STAThread]
        public static void Main()
        {
            string showPath = string.Empty;
            bool newShow = false;
            bool show_help = false;
            int deskTypeOverride = 0;
            string pipeUrlPrefix = string.Empty;
            bool skipMutex = false;
            int tcpPortNumber = -1;
            int deviceId = -1;
            bool bindConsole = false;
            System.Guid acnGuid = Guid.Empty;
            ShowTraceSource traceSource = ShowTraceSource.None;
            bool testMode = false;
            bool securityCheck = false;

            OptionSet p = new OptionSet()
                {
                    {"t|deskType:",
                        "the desk type to run as instead of using the registry value",
                        (int t) => deskTypeOverride = t },
                    {"tnp",
                        "Starts the engine in TP mode.",
                        (string t) => deskTypeOverride = (int)DeskType.TiMouse
                    },
                    { "urlPrefix:",
                        "a prefix to add to all WCF urls to allow you to have multiple titan processes running",
                        (string t) => pipeUrlPrefix = t },
                    { "p|port:",
                        "The TCP port to listen on for WCF (defaults to 808)",
                        (int t) => tcpPortNumber = t },
                    { "serialNumber:",
                        "The serial number to use to create the RDM device id",
                        (int t) => deviceId = t },
                    { "skipMutex",
                        "if set do not prevent multiple Titan processes from running",
                        t => skipMutex = t != null },
                    { "acnGuid:",
                        "force a particular ACN Guid",
                        t => System.Guid.TryParse(t, out acnGuid) },
                    { "testMode",
                        "Put the software in unit testing mode",
                        v => testMode = v != null },
                    { "?|h|help",
                        "show this message",
                        v => show_help = v != null },
					{ "newShow",
						"Create a new show on start up. (Do not load the shutdown file)",
						t => newShow = t != null },
				    { "b|bindConsole",
						"Causes the application to bind to the (terminal) console of the parent process",
						t => bindConsole = t != null},
				    { "s|securityCheck",
						"Check whether security is valid and immediately exit.",
						t => securityCheck = t != null},
                    { "offline",
                        "if set run in offline mode.",
                        t => { }, true },
                    { "<>", "Path of the show to load.",
                        (string t) => showPath = t }, };

            try
            {
                p.Parse(Environment.GetCommandLineArgs());
            }
            catch (OptionException e)
            {
                BindToParentConsole();
                Console.Write("titan: ");
                Console.WriteLine(e.Message);
                Console.WriteLine("Try `titan --help' for more information.");
                return;
            }

            if (show_help)
            {
                BindToParentConsole();
                ShowHelp(p);
                return;
            }

            if (bindConsole)
            {
                BindToParentConsole();
            }

            //Override the URL prefix to 2 if its TitanMobile
            if (deskTypeOverride == (int)DeskType.TitanMobile && string.IsNullOrEmpty(pipeUrlPrefix))
            {
                pipeUrlPrefix = "2";
            }

            // we don't want to load the show path if they are pending on the command line
            if (Environment.GetCommandLineArgs().Length != 0 && Environment.GetCommandLineArgs()[0] == showPath)
            {
                showPath = string.Empty;
            }

			if (skipMutex)
			{
				InitialiseExceptionsAndStartTitan(deskTypeOverride, pipeUrlPrefix, tcpPortNumber, deviceId, acnGuid, testMode, newShow, showPath, traceSource,securityCheck);
				return;
			}

			// Ensure only one Titan instance is running
			string productName = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductName;
            if (deskTypeOverride == (int)DeskType.TitanMobile)
            {
                productName = "TNPInstance";
            }
            if (deskTypeOverride == (int)DeskType.TitanMobile1)
            {
                productName = "TNPInstance1";
            }
            if (deskTypeOverride == (int)DeskType.TitanMobile2)
            {
                productName = "TNPInstance2";
            }

            if (deskTypeOverride == (int)DeskType.TitanMedia)
            {
                productName = "TitanMediaInstance";
            }

            Mutex mutex = new Mutex(true, productName);
			if (mutex.WaitOne(10, false))
			{
				try
				{
					InitialiseExceptionsAndStartTitan(deskTypeOverride, pipeUrlPrefix, tcpPortNumber, deviceId, acnGuid, testMode, newShow, showPath, traceSource, securityCheck);
				}
				finally
				{
					mutex.ReleaseMutex();
				}
            }
        }

        private App()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start the actual instance of Titan
        /// </summary>
		protected override async void OnStartup(StartupEventArgs e)
        {
	        try
	        {
		        base.OnStartup(e);

		        if (securityCheck)
		        {
			        Shutdown(TitanKickStarter.CheckSecurity());
			        return;
		        }

				MainWindow = new MainWindow();
				MainWindow.Show();

				await TitanKickStarter.CheckSecurity(true);

		        TitanKickStarter kickstarter = null;
		        if (deskTypeOverride == (int) DeskType.TitanMedia)
		        {
			        StartTitanMediaSandbox();
		        }
		        else
		        {
			        kickstarter = StartTitanWithOptions();
		        }

		        // if we're in dev mode we want to show some extra stuff.
		        if (kickstarter != null && ((MainWindow) MainWindow).ViewModel.IsDevelopment)
		        {
			        kickstarter.RegisterDeviceInfoChangeHandler((sender, deviceInfo) =>
			        {
				        Dispatcher.Invoke(() =>
				        {
					        var vm = ((MainWindow) MainWindow)?.ViewModel;
					        if (vm != null)
					        {
						        vm.ServerInfo = deviceInfo;
					        }
				        });
			        });
		        }
				#if WINDOWS
				DeviceManager.RegisterDeviceNotification(WindowExtensions.AddHook(MainWindow ,HwndHandler, true), DeviceManager.HidDeviceInterfaceGuid);
				#endif
		        var mainWindowViewModel = ((MainWindow) MainWindow).ViewModel;
		        mainWindowViewModel.TitanUrlPrefix = pipeUrlPrefix;
		        mainWindowViewModel.Status = null;
	        }
	        catch (Exception ex)
	        {
		        ExceptionManager.LogException(ex, TraceEventType.Critical);
	        }
        }

        private TitanKickStarter StartTitanWithOptions()
        {
            titan = new TitanKickStarter();
            titan.LoadFactorySettings(this.deskTypeOverride, this.pipeUrlPrefix, this.tcpPortNumber, this.deviceId, this.acnGuid, this.showPath, this.newShow);

            ShowTrace.TraceSources = traceSource;

            titan.Start();

            return titan;
        }

        /// <summary>
        /// Start the actual instance of Titan
        /// </summary>
        private void StartTitanMediaSandbox()
        {
            TitanMediaCore tmKickStarter = new TitanMediaCore();

            if (!string.IsNullOrEmpty(this.pipeUrlPrefix))
            {
                tmKickStarter.SetWcfUrlPrefix(this.pipeUrlPrefix);
            }

            if (this.tcpPortNumber > 0)
            {
                tmKickStarter.SetWcfPortNumber(this.tcpPortNumber);
            }

            if (this.deviceId > 0)
            {
                tmKickStarter.SetDeviceIdOverride(this.deviceId);
            }

            if (this.acnGuid != Guid.Empty)
            {
                tmKickStarter.SetAcnGuid(this.acnGuid);
            }

            if (this.testMode)
            {
                tmKickStarter.EnterTestMode();
            }
            titanMedia = AiServerSandbox.Startup(tmKickStarter);
        }


        private static void ShowHelp(OptionSet options)
        {
            Console.WriteLine("Usage: titan [OPTIONS]+");
            Console.WriteLine("Start the Titan Server.");
            Console.WriteLine("Command line options are used to override or configure certain behaviours.");            
            Console.WriteLine();
            Console.WriteLine("Options:");
            options.WriteOptionDescriptions(Console.Out);
        }

		#endregion

		#region Window Handling

		private IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
		{
			// Handle messages...
			if (msg == 0x0219)
			{
				titan?.NotifyDeviceChange(wparam, lparam);
			}
			else if (msg == WM_ENDSESSION)
			{
				// There is seriously no reason to prevent the application from closing
				MainWindow.Close();
				Application.Current.Shutdown();
			}

			handled = false;
			return IntPtr.Zero;
		}

		#endregion

		#region Shutdown

		protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                if (titan != null)
                {
                    titan.Stop();
                }
                base.OnExit(e);
                Console.WriteLine($"Exit Code = {e.ApplicationExitCode}");
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

		#endregion

		private static void InitialiseExceptionsAndStartTitan(int deskTypeOverride, string pipeUrlPrefix,
		    int tcpPortNumber, int deviceId, Guid acnGuid, bool testMode, bool newShow, string showPath, ShowTraceSource traceSource, bool securityCheck)
		{
			ExceptionManager.Initialise(pipeUrlPrefix.Trim('/'));

			App app = new App();
			app.deskTypeOverride = deskTypeOverride;
			app.pipeUrlPrefix = pipeUrlPrefix;
			app.tcpPortNumber = tcpPortNumber;
			app.deviceId = deviceId;
			app.acnGuid = acnGuid;
			app.newShow = newShow;
			app.showPath = showPath;
			app.traceSource = traceSource;
		    app.testMode = testMode;
			app.securityCheck = securityCheck;
			app.Run();
		}

		private static void BindToParentConsole()
        {
            AttachConsole(-1);
        }


	}
}
