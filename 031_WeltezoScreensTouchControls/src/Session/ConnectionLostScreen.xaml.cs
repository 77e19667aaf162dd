/*
 * Defines the layout control registered as "ConnectionLostScreen", a session browser screen that
 * gets its commands, menu events and property forwarding from SessionBrowserBase and supplies
 * ConnectionLostScreenViewModel as the view model those pieces work against.
 */
using System.Windows;
using System.Windows.Input;

using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Screens.Touch.Controls.Session
{
    /// <summary>
    /// This control manages the Connection Lost screen.
    /// </summary>
    [LayoutControl("ConnectionLostScreen")]
    public class ConnectionLostScreen : SessionBrowserBase
    {
        #region Static Constructor
        

        static ConnectionLostScreen()
        {
            // Points the default style key at this type so WPF looks up a theme style keyed by
            // ConnectionLostScreen instead of reusing the base control's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionLostScreen), new FrameworkPropertyMetadata(typeof(ConnectionLostScreen)));
        }
        #endregion


        protected override void CreateViewModel()
        {
            // Runs from the SessionBrowserBase constructor before DataContext is assigned, so it
            // is called before this class's own constructor body and must not rely on instance
            // state set there.
            this.ViewModel = new ConnectionLostScreenViewModel();
        }
    }
}
