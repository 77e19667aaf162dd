using System;
using System.Linq;
using Weltezo.Acw.UsbExpert;
using Weltezo.Acw.UsbExpert.Contracts;
using System.ServiceProcess;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Shell
{
    public class VirtualKeyInjector
    {
        private Panels panelService = new Panels();
        private bool isConnected;

        private bool IsConnected
        {
            // Reads true only while both the local flag and the service report a connection, so a
            // dropped service reads as disconnected without Disconnect being called.
            get { return isConnected && panelService.IsAlive(); }
            set { isConnected = value; }
        }


        public void Connect()
        {
            // Only these three exception types are logged and leave the injector disconnected; any
            // other exception propagates.
            try
            {
                panelService.Connect();
                IsConnected = true;
            }
            catch (InvalidOperationException e)
            {
                IsConnected = false;
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
            }
            catch (System.ServiceProcess.TimeoutException e)
            {
                IsConnected = false;
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
            }
            catch (NullReferenceException e)
            {
                IsConnected = false;
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
            }
        }

        public void Disconnect()
        {
            // Does nothing unless Connect succeeded; a dropped link is still disconnected, so the
            // service stops retrying.
            if (isConnected)
            {
                panelService.Disconnect();
                IsConnected = false;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when not connected. The single key is sent as a
        /// one-element list.
        /// </summary>
        public void SendKeyPress(int panelId, int itemId, int state)
        {
            if (IsConnected)
            {
                panelService.KeyPress(new KeyValue(panelId, itemId, state).ToEnumerable().ToList());
                return;
            }


            else
            {
                throw new InvalidOperationException("Attempt to send key press when service is not connected.");
            }
        }

        public void InjectKeyswitch(KeyswitchPosition position)
        {
            const int PWCSoftPanel = 97;
            // A position outside the three cases sends nothing.
            switch (position)
            {
                case KeyswitchPosition.System:
                    // System key ITEM_NUMBER 20, PANEL_NUMBER 97
                    // Inject Virtual PWC Key Press on soft panel in lead key pillar containing system key.
                    // Ids are { PARAM_PWC_SYSTEM_SETUP_BUTTON__ID, CONTROL_TYPE_BUTTON },
                    SendKeyPress(PWCSoftPanel, 20, 1);
                    break;
                case KeyswitchPosition.Run:
                    // Clear system key and program key.
                    SendKeyPress(PWCSoftPanel, 20, 0);
                    SendKeyPress(PWCSoftPanel, 19, 0);
                    break;
                case KeyswitchPosition.Program:
                    // Program key ITEM_NUMBER 19, PANEL_NUMBER 97
                    // Inject Virtual PWC Key Press on soft panel in lead key pillar containing program key.
                    // Ids are { PARAM_PWC_PROGRAM_BUTTON__ID, CONTROL_TYPE_BUTTON },
                    SendKeyPress(PWCSoftPanel, 19, 1);
                    break;
            }
        }

        public enum KeyswitchPosition
        {
            System,
            Run,
            Program
        }
    }
}
