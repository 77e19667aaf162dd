/*
 * Runs a GatewayController as a Windows service. OnStart creates and starts it, and OnStop
 * disposes it. An exception from either is logged as critical through ExceptionManager and not
 * rethrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Weltezo.Acn.Gateway;
using Weltezo.General.ExceptionHandling;
using System.ServiceProcess;

namespace ACNGateway
{
    public class AcnGatewayService : ServiceBase
    {
        GatewayController gateway;

        private System.ComponentModel.IContainer components;

        public AcnGatewayService()
        {
            // Set up before OnStart and OnStop log through it.
            ExceptionManager.Initialise();

            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                gateway = new GatewayController();
                gateway.Start();
            }
            catch (Exception ex)
            {
                // Because the exception is caught here, OnStart still returns normally after the
                // gateway fails to start.
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        protected override void OnStop()
        {
            try
            {
                // If the constructor in OnStart threw, gateway is still null here, and the
                // resulting exception is logged by the catch below.
                gateway.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
