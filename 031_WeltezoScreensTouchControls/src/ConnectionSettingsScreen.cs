/*
 * Exposes three connection actions as WPF routed commands on a touch screen control and forwards
 * each executed command as a named event through ContextExecutor. The static constructor creates
 * the commands and redirects the default style key, and the instance constructor registers the
 * event names with its ActionProvider before binding each command to its handler. The control owns
 * its provider: replacing it through the Provider setter disposes the previous instance, and
 * Dispose clears it before disposing the base control.
 */
using System.Windows;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("connectionSettingsControl")]
    public class ConnectionSettingsScreen : SkinableScreenControl
    {
        /// <summary>
        /// Runs once before any instance exists, so the commands are non-null by the time the
        /// instance constructor binds them or XAML refers to them.
        /// </summary>
        static ConnectionSettingsScreen()
        {
            ConnectBackup = new RoutedUICommand("Connect Backup", "ConnectBackup", typeof(ConnectionSettingsScreen));
            ConnectRemote = new RoutedUICommand("Connect Remote", "ConnectRemote", typeof(ConnectionSettingsScreen));
            ConnectBackupAndRemote = new RoutedUICommand("Connect Backup And Remote", "ConnectBackupAndRemote", typeof(ConnectionSettingsScreen));
            // Without this override WPF would look up the base class style instead of a style
            // keyed by this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionSettingsScreen), new FrameworkPropertyMetadata(typeof(ConnectionSettingsScreen)));
        }
        /// <summary>
        /// The field initializer runs before the constructor body, so RegisterInterfaces already
        /// has a provider to register names with.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        #region WPF Commands

        /// <summary>
        /// Command to Backup Connect.
        /// </summary>
        public static RoutedUICommand ConnectBackup;

        /// <summary>
        /// Command to Remote Connect.
        /// </summary>
        public static RoutedUICommand ConnectRemote;

        /// <summary>
        /// Command to Backup And Remote Connect.
        /// </summary>
        public static RoutedUICommand ConnectBackupAndRemote;

        #endregion

        /// <summary>
        /// Create a new Connection Settings Screen and interface with the Connection Manager.
        /// </summary>
        public ConnectionSettingsScreen()
            : base()
        {
            // Registration comes before the bindings, but the bindings are added even when no
            // names were registered.
            RegisterInterfaces();

            CommandBindings.Add(new CommandBinding(ConnectBackup, ConnectBackupExecuted));
            CommandBindings.Add(new CommandBinding(ConnectRemote, ConnectRemoteExecuted));
            CommandBindings.Add(new CommandBinding(ConnectBackupAndRemote, ConnectBackupAndRemoteExecuted));
        }

        /// <summary>
        /// Register the Interface to the Console.
        /// </summary>
        protected void RegisterInterfaces()
        {
            // Event names are registered only when the static ActionProvider.Executor is set;
            // otherwise the commands still fire through ContextExecutor.
            if (ActionProvider.Executor != null)
            {
                this.Provider.TryRegisterEvent("ConnectBackup");
                this.Provider.TryRegisterEvent("ConnectRemote");
                this.Provider.TryRegisterEvent("ConnectBackupAndRemote");
            }
        }

        public override void Dispose()
        {
            // Assigning null goes through the Provider setter, which disposes the current provider
            // before the base control is disposed.
            this.Provider = null;

            base.Dispose();
        }

        #region Private / Protected Fields

        /// <summary>
        /// Gets and sets the <see cref="ActionProvider"/>
        /// </summary>
        protected ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }
            set
            {
                // The setter takes ownership: the provider held so far is disposed before the new
                // value is stored, and assigning null just releases it.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }
                this.actionProvider = value;
            }
        }

        #endregion

        #region Command Event Handlers

        /// <summary>
        /// Each handler ignores sender and arguments and fires an event whose name matches the name
        /// string given to its command.
        /// </summary>
        private void ConnectBackupExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("ConnectBackup");
        }

        private void ConnectRemoteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("ConnectRemote");
        }

        private void ConnectBackupAndRemoteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("ConnectBackupAndRemote");
        }
        #endregion
    }
}
