/*
 * Hosts the web API as a Windows service. On start it creates and starts an InvokeQueue, and
 * through that queue it builds a PanelManager and starts its web API. Calls the panel routes
 * through UIThreadInvokeDelegate go through the same queue. On stop the panel is stopped through
 * the queue before the queue itself is stopped. Failures are logged through ExceptionManager
 * rather than rethrown.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers;
using Weltezo.WebAPI;

namespace WebAPIService
{
    public partial class WebAPIMain : ServiceBase
    {
        PanelManager panel;
        InvokeQueue mainThread;
        
        public WebAPIMain()
        {
            // Runs before InitializeComponent and before any code path that logs through
            // ExceptionManager.
            ExceptionManager.Initialise();
            InitializeComponent();
        }

        protected override void OnStart(string [] args)
        {
            try 
            {
                mainThread = new InvokeQueue();
                // The handler is attached before Start, so exceptions the queue reports once
                // running are logged at Error level.
                mainThread.UnhandledException += new UnhandledExceptionEventHandler(mainThread_UnhandledException);
                mainThread.Start ();

                mainThread.Invoke(() => 
                {
                    panel = new PanelManager();
                    panel.UIThreadInvokeDelegate = UIInvokeCallback;
                    panel.StartWebAPIService();
                });
            } 
            catch (Exception e)
            {
                // Startup failures are logged as Critical and swallowed, so OnStart returns
                // normally.
                ExceptionManager.LogException(e, TraceEventType.Critical );
            }
        }

        void mainThread_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException ((Exception)e.ExceptionObject, TraceEventType.Error );
        }

        object UIInvokeCallback(Delegate method, params object[] args)
        {
            // Wraps the delegate and its arguments in a Func<object>, so DynamicInvoke runs
            // through the queue and its result is handed back to the panel.
            return mainThread.Invoke(new Func<object>(() => { return method.DynamicInvoke(args); }));
        }

        protected override void OnStop()
        {
            try
            {
                mainThread.Invoke(() =>
                {
                    if (panel != null)
                    {
                        // The panel is stopped inside the queue, before the queue itself is
                        // stopped below.
                        panel.Stop();
                        panel = null;
                    }
                });

                if (mainThread != null)
                {
                    mainThread.Stop();
                    mainThread = null;
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Critical);
            }
        }
    }
}
