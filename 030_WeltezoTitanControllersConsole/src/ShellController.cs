using System;
using Weltezo.Menus;
using Weltezo.Shell;

namespace Weltezo.Titan.Controllers.Console
{
    [MenuProvider("Shell")]
    public class ShellController : Controller
    {
        #region Member Variables

        [MenuProperty("SessionStatus", false)]
        private readonly MenuProperty<String> sessionStatusProperty = new MenuProperty<String>(String.Empty);
        [MenuProperty("NetworkIcon", false)]
        private readonly MenuProperty<NetworkIcons> networkIconProperty = new MenuProperty<NetworkIcons>(NetworkIcons.None);
        [MenuProperty("ConsoleName", false)]
        private readonly MenuProperty<String> consoleNameProperty = new MenuProperty<String>(String.Empty);

        #endregion Member Variables

        #region Constructor / Destructor

        public ShellController()
        {
            RegisterInterfaces();

            ConsoleName = TitanDevice.Label;
        }

        #endregion Constructor / Destructor

        #region Properties

        [MenuAction("SetShowName", typeof(StringHandler))]
        public void SetShowName(String value)
        {
            // The show name goes only to the panel status and is not kept in a menu property here.
            PanelStatusPropertyController.ShowName = value;
        }

        /// <summary>
        /// The setter also pushes the value to the panel status, so the menu and the panel stay in
        /// step.
        /// </summary>
        public String SessionStatus
        {
            get { return sessionStatusProperty.Value; }
            set
            {
                sessionStatusProperty.Value = value;

                PanelStatusPropertyController.SessionStatus = value;
            }
        }

        public NetworkIcons NetworkIcon
        {
            get { return networkIconProperty.Value; }
            set
            {
                networkIconProperty.Value = value;

                PanelStatusPropertyController.NetworkIcon = value;
            }
        }

        /// <summary>
        /// Unlike SessionStatus and NetworkIcon, this only updates the menu property and never
        /// reaches the panel status.
        /// </summary>
        public String ConsoleName
        {
            get { return consoleNameProperty.Value; }
            set { consoleNameProperty.Value = value; }
        }

        /// <summary>
        /// The delegate type must list the same parameter types in the same order as this method's
        /// signature.
        /// </summary>
        [MenuAction("SetSessionStatus", typeof(Action<TitanEngineController.StartupStates, String, Boolean, String, String>))]
        public void SetSessionStatus(TitanEngineController.StartupStates state, String sessionId, Boolean hasConnectedClients, String remoteDeviceLegend, String backupTargetLegend)
        {
            // Every branch sets both the text and the icon, so nothing from the previous state
            // survives a change.
            switch (state)
            {
                case TitanEngineController.StartupStates.RemoteEngineUnavailable:
                    SessionStatus = "Connection Lost";
                    NetworkIcon = NetworkIcons.None;
                    break;
                case TitanEngineController.StartupStates.BackupMode:
                    // String.Format renders a null legend as empty, giving "Backing Up " with
                    // nothing after it.
                    SessionStatus = String.Format("Backing Up {0}", backupTargetLegend);
                    NetworkIcon = NetworkIcons.Updating;
                    break;
                case TitanEngineController.StartupStates.Loading:
                    SessionStatus = String.Empty;
                    NetworkIcon = NetworkIcons.None;
                    break;
                case TitanEngineController.StartupStates.DebugMode:
                    SessionStatus = "DMX spoiler active";
                    NetworkIcon = NetworkIcons.None;
                    break;
                case TitanEngineController.StartupStates.OfflineMode:
                case TitanEngineController.StartupStates.DongleActive:
                case TitanEngineController.StartupStates.DongleTitanOneActive:
                case TitanEngineController.StartupStates.DongleTitanTwoActive:
                    // Only the exact "LocalDevice" id counts as this console hosting the session.
                    // Any other value, including null, shows it as following the remote device.
                    if (sessionId != "LocalDevice")
                    {
                        SessionStatus = String.Format("Slave To {0}", remoteDeviceLegend);
                        NetworkIcon = NetworkIcons.Slave;
                    }
                    else
                    {
                        // A hosting console with no connected clients shows no role at all.
                        if (hasConnectedClients)
                        {
                            SessionStatus = String.Format("Master");
                            NetworkIcon = NetworkIcons.Master;
                        }
                        else
                        {
                            SessionStatus = String.Empty;
                            NetworkIcon = NetworkIcons.None;
                        }
                    }
                    break;
                default:
                    SessionStatus = String.Empty;
                    NetworkIcon = NetworkIcons.None;
                    break;
            }
        }

        public override string XmlNodeName
        {
            get
            {
                return "ShellController";
            }
        }

        #endregion Properties

        #region Menu Interface

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        #endregion Menu Interface

        #region Dispose

        /// <summary>
        /// Clears the panel status whatever the value of disposing, so the panel does not keep
        /// showing this controller's values afterwards.
        /// </summary>
        public override void Dispose(Boolean disposing)
        {
            PanelStatusPropertyController.ShowName = String.Empty;
            PanelStatusPropertyController.SessionStatus = String.Empty;
            PanelStatusPropertyController.NetworkIcon = NetworkIcons.None;
            
            base.Dispose(disposing);
        }

        #endregion Dispose
    }
}
