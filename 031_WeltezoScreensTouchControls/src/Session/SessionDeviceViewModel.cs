/*
 * Describes one Titan Net server within a session, built on the base Titan Net device view model.
 * Setting SessionInfo hooks its StatusChanged event; each status change, run on the UI thread,
 * copies the session state and contactability and then sets the base Info to the session's server
 * info. When that info updates, the endpoint address is turned into a short display address and
 * the server mode and show name are refreshed. Disposal clears SessionInfo, which unhooks the
 * event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Screens.Touch.Controls.Session
{
    /// <summary>
    /// View model to describe a Titan Net Server 
    /// </summary>
    public class SessionDeviceViewModel : TitanNetDeviceViewModel, IConnectableViewModel
    {
        public SessionDeviceViewModel()
        {
            this.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        private Dispatcher Dispatcher { get; set; }

        private string url = string.Empty;
        private ISessionInfo sessionInfo;
        private string connectionState;
        private Point connectionPoint;
        private double connectionOffset = 0.5;
        private string serverMode;
        private string showName;
        public ISessionInfo SessionInfo
        {
            get => this.sessionInfo;
            set
            {
                // Runs OnSessionInfoChanged even when set to null, so clearing the session also
                // clears Info; State and contactability keep their last values then.
                if (!ReferenceEquals(this.sessionInfo, value))
                {
                    if (this.sessionInfo != null)
                    {
                        this.sessionInfo.StatusChanged -= this.sessionInfo_StatusChanged;
                    }

                    this.sessionInfo = value;

                    if (this.sessionInfo != null)
                    {
                        this.sessionInfo.StatusChanged += this.sessionInfo_StatusChanged;
                    }

                    this.OnSessionInfoChanged();
                }
            }
        }

        private void sessionInfo_StatusChanged(object sender, EventArgs e)
        {
            // Runs inline on the UI thread and is queued there otherwise, so these property
            // changes happen on that thread.
            if (this.Dispatcher.CheckAccess())
            {
                this.OnSessionInfoChanged();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(this.OnSessionInfoChanged));
            }
        }

        /// <summary>
        /// Null whenever Info is not server information.
        /// </summary>
        public AcwTitanNetServerInformation ServerInfo => this.Info as AcwTitanNetServerInformation;

        private void OnSessionInfoChanged()
        {
            if (this.SessionInfo != null)
            {
                this.State = this.SessionInfo.State.ToString();
                this.FillIsContactable();
            }

            this.Info = this.SessionInfo == null ? null : this.sessionInfo.ServerInfo;
        }

        protected override void FillIsContactable()
        {
            if (this.SessionInfo != null)
            {
                this.IsContactable = this.SessionInfo.IsContactable;
            }
        }

        /// <summary>
        /// Runs after the base has handled the new info, and fills the server fields only when Info
        /// is AcwTitanNetServerInformation.
        /// </summary>
        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();

            if (this.ServerInfo != null)
            {
                if (this.ServerInfo.EndPointAddress != null)
                {
                    string s = this.ServerInfo.EndPointAddress.Replace("net.tcp://", string.Empty).Replace("net.pipe://", string.Empty).Replace("/Titan/", string.Empty);

                    // A local endpoint is shown as the comma-separated IP addresses of the
                    // server's adaptors instead.
                    if (s == "localhost")
                    {
                        s = string.Join(", ", this.ServerInfo.Adaptors.Select(a => a.IpAddress.ToString()));
                    }

                    // When EndPointAddress is null the previous Url is kept.
                    this.Url = s;
                }

                // The enum name of the server mode is reformatted by PascalCaseToNatural for
                // display.
                this.ServerMode = this.ServerInfo.ServerMode.ToString().PascalCaseToNatural();
                this.FillShowName();
            }
        }

        /// <summary>
        /// OnInfoUpdated calls this only after checking ServerInfo for null, which the body relies
        /// on.
        /// </summary>
        protected virtual void FillShowName()
        {
            this.ShowName = this.ServerInfo.ShowName;
        }

        public string Url
        {
            get
            {
                return this.url;
            }

            set
            {
                if (this.url != value)
                {
                    this.url = value;
                    this.OnPropertyChanged("Url");
                }
            }
        }

        public string State
        {
            get
            {
                return this.connectionState;
            }

            set
            {
                if (this.connectionState != value)
                {
                    this.connectionState = value;
                    this.OnPropertyChanged("State");
                }
            }
        }

        public Point ConnectionPoint
        {
            get
            {
                return this.connectionPoint;
            }

            set
            {
                if (this.connectionPoint != value)
                {
                    this.connectionPoint = value;
                    this.OnPropertyChanged("ConnectionPoint");
                }
            }
        }

        public double ConnectionOffset
        {
            get
            {
                return this.connectionOffset;
            }

            set
            {
                if (this.connectionOffset != value)
                {
                    this.connectionOffset = value;
                    this.OnPropertyChanged("ConnectionOffset");
                }
            }
        }

        public string ServerMode
        {
            get => this.serverMode;
            set
            {
                if (this.serverMode != value)
                {
                    this.serverMode = value;
                    this.OnPropertyChanged("ServerMode");
                }
            }
        }

        public string ShowName
        {
            get => this.showName;
            set
            {
                if (this.showName != value)
                {
                    this.showName = value;
                    this.OnPropertyChanged("ShowName");
                }
            }
        }

        protected override void OnDispose()
        {
            // Clearing SessionInfo unhooks StatusChanged and resets Info before base disposal.
            this.SessionInfo = null;
            base.OnDispose();
        }
    }
}
