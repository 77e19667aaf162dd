/*
 * Session browser control that creates a routed TerminateSession command and binds it to a handler
 * that fires the TerminateSession layout event. The event is registered only when
 * ProviderBase.Executor exists, and the control supplies a SessionBrowserViewModel.
 */
using System.Windows;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Touch.Controls.Session;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("sessionSettingsControl")]
    public class SessionBrowserView : SessionBrowserBase
    {
        public static RoutedUICommand TerminateSession;

        static SessionBrowserView()
        {
            // One command instance is shared by all instances of the view.
            TerminateSession = new RoutedUICommand("Terminate Session", "TerminateSession", typeof(SessionBrowserView));
            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SessionBrowserView), new FrameworkPropertyMetadata(typeof(SessionBrowserView)));
        }
        
        public SessionBrowserView()
        {
            CommandBindings.Add(new CommandBinding(TerminateSession, TerminateSessionExecuted));
        }
        
        protected override void RegisterInterfaces()
        {
            base.RegisterInterfaces();

            // Without an executor the event is not registered.
            if (ProviderBase.Executor != null)
            {
                Provider.TryRegisterEvent("TerminateSession");
            }
        }

        protected override void CreateViewModel()
        {
            ViewModel = new SessionBrowserViewModel();
        }


        private void TerminateSessionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("TerminateSession");
        }
    }
}
