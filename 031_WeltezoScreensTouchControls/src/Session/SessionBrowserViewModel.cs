/*
 * Session browser view model that extends the shared session rebuild with two flags: whether the
 * local server has connected clients that could be terminated, and whether this device may leave
 * its active session. Both are recomputed after every base fill and raise change notifications
 * only when they flip.
 */
using System.Windows;

using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Session;

using Wintellect.PowerCollections;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls.Session
{
    public class SessionBrowserViewModel : SessionBrowserBaseViewModel
    { 
        protected override void FillSessions()
        {
            base.FillSessions();
            // Runs after the base rebuild so the flags reflect the same pass; unlike the base
            // fill, it reads SessionController with no null check.
            this.CanTerminateSession = this.SessionController.HasLocalServerGotConnectedClients();
            // False only when the active id is exactly "LocalDevice"; a null or any other id gives
            // true.
            this.CanLeaveSession = this.ActiveSessionId != "LocalDevice";
        }

        #region Fields
        private bool canLeaveSession;
        private bool canTerminateSession;
        #endregion

        #region Properties
        public bool CanLeaveSession
        {
            get
            {
                return this.canLeaveSession;
            }

            set
            {
                if (this.canLeaveSession != value)
                {
                    this.canLeaveSession = value;
                    this.OnPropertyChanged("CanLeaveSession");
                }
            }
        }

        public bool CanTerminateSession
        {
            get
            {
                return this.canTerminateSession;
            }

            set
            {
                if (this.canTerminateSession != value)
                {
                    this.canTerminateSession = value;
                    this.OnPropertyChanged("CanTerminateSession");
                }
            }
        }        
        #endregion
    }
}
