using System;
using Weltezo.Titan.Controllers;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Screens.Touch.Controls.Session
{
    /// <summary>
    /// Generate a dummy session for the benefit of the session browser.
    /// </summary>
    class DummySession : ISessionInfo
    {
        #region Fields
        /// <summary>
        /// FillSessions creates these for clients seen only in another device's client list, so
        /// they can be shown without a server record of their own.
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        public bool IsContactable
        {
            get;
            set;
        }

        /// <summary>
        /// A dummy session is never hub connected.
        /// </summary>
        public bool IsHubConnected
        {
            get
            {
                return false;
            }
        }

        public AcwTitanNetServerInformation ServerInfo
        {
            get;
            set;
        }

        public TitanEngineController.StartupStates State
        {
            get
            {
                // This type is not used by the session browser, return minus one to distinguish from actual values.
                return (TitanEngineController.StartupStates)(-1);
            }
        }

        public event EventHandler StatusChanged;
        #endregion
    }
}
