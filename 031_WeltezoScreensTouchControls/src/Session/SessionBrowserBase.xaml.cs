/*
 * Base screen control for session browsers: it asks the derived class for a view model, makes it
 * the DataContext, registers menu events with an action provider and binds four routed commands
 * that fire matching named events. Layout properties forwarded to the screen are copied into the
 * view model on the UI thread, and each copied id can make the view model rebuild its session
 * list. Dispose releases the provider first, then the view model, then the base control.
 */
using System.Windows.Input;

using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Menus.Providers;

namespace Weltezo.Screens.Touch.Controls.Session
{
    /// <summary>
    /// Base class for the session browser screens.
    /// </summary>
    public abstract class SessionBrowserBase : SkinableScreenControl
    {
        #region Commands
        /// <summary>
        /// Static routed commands that buttons in the screen's template can raise, optionally with
        /// a parameter; each instance handles them through the bindings added in its constructor.
        /// </summary>
        public static RoutedUICommand SelectSession = new RoutedUICommand("Select Session", "SelectSession", typeof(SessionBrowserBase));
        public static RoutedUICommand LeaveSession = new RoutedUICommand("Leave Session", "LeaveSession", typeof(SessionBrowserBase));
        public static RoutedUICommand Connect = new RoutedUICommand("Connect", "Connect", typeof(SessionBrowserBase));
        public static RoutedUICommand TakeOver = new RoutedUICommand("TakeOver", "TakeOver", typeof(SessionBrowserBase));
        #endregion

        /// <summary>
        /// Initialized before the constructor body runs, so Provider is already non-null when
        /// RegisterInterfaces uses it.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Initializes the new instance of the SessionBrowserBase control.
        /// </summary>
        public SessionBrowserBase()
        {
            // Virtual call from the constructor: the derived CreateViewModel runs before the
            // derived constructor body, and it must set ViewModel before the DataContext
            // assignment below reads it.
            this.CreateViewModel();

            this.DataContext = this.ViewModel;

            this.RegisterInterfaces();

            // register own commands to handle events associated with control instances
            this.CommandBindings.Add(new CommandBinding(LeaveSession, this.LeaveSessionExecuted));
            this.CommandBindings.Add(new CommandBinding(Connect, this.ConnectExecuted));
            this.CommandBindings.Add(new CommandBinding(SelectSession, this.SelectSessionExecuted));
            this.CommandBindings.Add(new CommandBinding(TakeOver, this.TakeOverExecuted));
        }

        protected abstract void CreateViewModel();

        /// <summary>
        /// The view model this view uses.
        /// </summary>
        protected SessionBrowserBaseViewModel ViewModel { get; set; }

        public override void Dispose()
        {
            // Assigning null through the Provider setter disposes the current action provider
            // before the view model and base control are released.
            this.Provider = null;
            this.ViewModel.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// The menu action provider.
        /// </summary>
        protected ActionProvider Provider
        {
            get { return this.actionProvider; }
            set
            {
                if (this.actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                this.actionProvider = value;
            }
        }

        /// <summary>
        /// Register necessary interfaces.
        /// </summary>
        protected virtual void RegisterInterfaces()
        {
            // Events are registered only when a static executor exists; otherwise none of the four
            // names is registered.
            if (ActionProvider.Executor != null)
            {
                // These event names match the ones fired by the command handlers below.
                this.Provider.TryRegisterEvent("MasterConsoleSelected");
                this.Provider.TryRegisterEvent("LeaveSession");
                this.Provider.TryRegisterEvent("ConnectSelected");
                this.Provider.TryRegisterEvent("TakeOver");
            }
        }

        /// <summary>
        /// Overriden to synchronize properties of the screen control and related view model.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            // If this is called off the UI thread, the same method is queued asynchronously on the
            // dispatcher and does its work there, so view model properties are only written on the
            // UI thread.
            if (this.Dispatcher.CheckAccess())
            {
                base.OnPropertiesChanged();

                // get the forwarded parameter values
                if (this.Properties != null)
                {                    
                    // Skipped entirely when no properties have been forwarded.
                    this.SyncProperties();
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
            }
        }

        /// <summary>
        /// Updates relevant properties of the view model.
        /// </summary>
        protected virtual void SyncProperties()
        {
            // Try get session controller.
            if (this.Properties.ContainsKey("SessionController"))
            {
                // The as cast yields null for any other type, and assigning null makes the view
                // model unhook its previous controller's ServerListChanged handler. The controller
                // is set before the id strings below, so their FillSessions calls already have a
                // controller to read from.
                this.ViewModel.SessionController = this.Properties["SessionController"].Value as TitanEngineController;
            }

            // Try get selected session id string.
            string value;
            // Each string only overwrites the view model when the property is present; the
            // SelectedSessionId and ActiveSessionId setters rerun FillSessions whenever the value
            // changes.
            if (this.TryGetPropertyString("SelectedSessionId", out value))
            {
                this.ViewModel.SelectedSessionId = value;
            }
            
            // Try get current session id string.
            if (this.TryGetPropertyString("ActiveSessionId", out value))
            {
                this.ViewModel.ActiveSessionId = value;
            }
            
            // Try get show name string.
            if (this.TryGetPropertyString("ShowName", out value))
            {
                // The view model passes this on to LocalConsoleModel.SessionShowName.
                this.ViewModel.ShowName = value;
            }
        }
        
        #region Command Executions
        private void SelectSessionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
           // Only a SessionNetworkViewModel parameter is handled; any other parameter, or a
           // network without a master, fires no event.
           if (e.Parameter is SessionNetworkViewModel)
           {
               var network = (SessionNetworkViewModel)e.Parameter;
               if (network.Master != null)
               {
                   this.SelectConsole(network.Master.DeviceId);
               }
           }
        }

        protected void SelectConsole(string deviceId)
        {
            // Sends the master's device id as the action parameter named deviceId.
            this.ContextExecutor.FireEvent("MasterConsoleSelected", new ActionParameter("deviceId", deviceId));
        }

        private void LeaveSessionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.FireEvent("LeaveSession");
        }

        private void ConnectExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.FireEvent("ConnectSelected");
        }

        private void TakeOverExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.FireEvent("TakeOver");
        }
        #endregion
    }
}
