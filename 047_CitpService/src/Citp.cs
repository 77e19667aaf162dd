/*
 * Hosts a CitpController as a Windows service, calling its Start and Stop from the service's start
 * and stop events and logging any exception they throw as critical instead of rethrowing it.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Weltezo.Citp;
using Weltezo.General.ExceptionHandling;

namespace CitpService
{
    public partial class Citp : ServiceBase
    {
        public Citp()
        {
            ExceptionManager.Initialise();
            InitializeComponent();
        }

        /// <summary>
        /// This field initializer runs before the constructor body, so the controller is built
        /// before ExceptionManager.Initialise is called.
        /// </summary>
        CitpController controller = new CitpController();

        protected override void OnStart(string[] args)
        {
            try
            {
               controller.Start();
            }
            catch(Exception ex)
            {
               ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        protected override void OnStop()
        {
            try
            {
               controller.Stop();
            }
            catch(Exception ex)
            {
               ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }
    }
}
