/*
 * Status screen for a TitanNet backup, with a TitanNetStatusViewModel as its DataContext. Layout
 * property changes feed the session controller, device information, syncing flag, show controller
 * and user details into this screen or its view model. Device information fills the backup legend,
 * hardware type and Info. UpdateState then derives the connection state from the syncing flag and
 * Info's health. Load and save progress from the ShowController is moved to the UI thread before
 * it reaches the view model. Three routed commands, bound in the constructor, fire LeaveBackup,
 * SyncNow and TakeoverMaster through ContextExecutor.BeginFireEvent.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.Backup;
using Weltezo.Acw.Titan.Show;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("TitanNetBackupStatusScreen")]
    public class TitanNetBackupStatusScreen : SkinableScreenControl
    {
        private ShowController show;
        private TitanEngineController sessionController;
        private AcwTitanNetServerInformation serverInfo;
        private bool isSyncing = false;

        /// <summary>
        /// The static constructor runs before any instance constructor, so the three commands
        /// already exist when the instance constructor binds them.
        /// </summary>
        static TitanNetBackupStatusScreen()
        {
            LeaveBackup = new RoutedUICommand("Leave Backup", "LeaveBackup", typeof(TitanNetBackupStatusScreen));
            SyncNow = new RoutedUICommand("Sync Now", "SyncNow", typeof(TitanNetBackupStatusScreen));
            TakeoverMaster = new RoutedUICommand("Takeover", "TakeoverMaster", typeof(TitanNetBackupStatusScreen));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TitanNetBackupStatusScreen),
                new FrameworkPropertyMetadata(typeof(TitanNetBackupStatusScreen)));
        }
        protected ActionProvider actionProvider = new ActionProvider();


        public TitanNetBackupStatusScreen()
            : base()
        {
            this.ViewModel = new TitanNetStatusViewModel();
            this.DataContext = this.ViewModel;

            // Each binding routes the command, when invoked from this control or its template, to
            // its handler here.
            this.CommandBindings.Add(new CommandBinding(LeaveBackup, LeaveBackupExecuted));
            this.CommandBindings.Add(new CommandBinding(SyncNow, SyncNowExecuted));
            this.CommandBindings.Add(new CommandBinding(TakeoverMaster, TakeoverMasterExecuted));
        }

        /// <summary>
        /// The finally makes base.Dispose run even if the view model's Dispose throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (this.ViewModel != null)
                {
                    this.ViewModel.Dispose();
                    this.ViewModel = null;
                }
            }
            finally
            {
                base.Dispose();
            }
        }

        private void RegisterInterfaces()
        {
            if (ProviderBase.Executor != null)
            {
                Provider.TryRegisterEvent("LeaveBackup");
                Provider.TryRegisterEvent("SyncNow");
                Provider.TryRegisterEvent("TakeoverMaster");
            }
        }

        protected ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }

        }

        private ShowController Show
        {
            get
            {
                return show;
            }
            // Moves the LoadSaveShowProgressReceived subscription to the new controller; null only
            // unsubscribes.
            set
            {
                if (value != show)
                {
                    if (show != null)
                    {
                        show.LoadSaveShowProgressReceived -= Show_LoadSaveShowProgressReceived;
                    }
                    show = value;
                    if (show != null)
                    {
                        show.LoadSaveShowProgressReceived += Show_LoadSaveShowProgressReceived;
                    }
                }
            }
        }

        void Show_LoadSaveShowProgressReceived(object sender, EventArgs<LoadShowProgressInformation> e)
        {
            var info = e.Data;
            // Finished notifications are not forwarded, so the view model gets no progress update
            // for them.
            if (info.InfoType != AcwLoadShowProgressType.Finished)
            {
                UpdateProgressBar(info);
            }
        }

        private void UpdateProgressBar(LoadShowProgressInformation info)
        {
            // Progress can arrive on any thread. Off the UI thread the call reposts itself with
            // the same info, and the ViewModel check covers progress that arrives after Dispose
            // cleared it.
            if (this.Dispatcher.CheckAccess())
            {
                if (ViewModel != null)
                {
                    this.ViewModel.UpdateProgressBar(info);
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action<LoadShowProgressInformation>(this.UpdateProgressBar), info);
            }
        }

        /// <summary>
        /// Base handling runs first, then known property ids are routed to this screen or its view
        /// model, and unknown ids fall through the switch. Any exception, including a failed direct
        /// cast for ShowController, Syncing or DeviceInfo, is logged and not rethrown. Off the UI
        /// thread the same event args are reposted, and the reposted call catches its own
        /// exceptions.
        /// </summary>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            try
            {
                if (this.Dispatcher.CheckAccess())
                {
                    base.OnPropertyChanged(e);
                                      
                    // Code for processing Properties other than layout.
                    switch (e.PropertyId)
                    {
                        case "SessionController":
                            this.SessionController = e.NewValue as TitanEngineController;
                            break;
                        
                        case "ShowName":
                            this.ViewModel.ShowName = e.NewValue as string;
                            break;

                        case "ShowController":
                            this.Show = (ShowController)e.NewValue;
                            break;

                        case "Syncing":
                            this.IsSyncing = (bool)e.NewValue;
                            break;

                        case "DeviceInfo":
                            this.DeviceInfo = (AcwTitanNetServerInformation)e.NewValue;
                            break;

                        case "CurrentUser":
                            ViewModel.User = e.NewValue as string;
                            break;

                        case "CurrentHandleWorld":
                            ViewModel.HandleWorld = e.NewValue as string;
                            break;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new OnPropertyChangedHandler(this.OnPropertyChanged), e);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        public TitanNetStatusViewModel ViewModel
        {
            get;
            set;
        }

        public TitanEngineController SessionController
        {
            get
            {
                return sessionController;
            }
            // A change runs UpdateSessionInfo, which reads only DeviceInfo, so a new controller on
            // its own just recomputes the state.
            set
            {
                if (sessionController != value)
                {
                    sessionController = value;
                    UpdateSessionInfo();
                }
            }
        }

        public AcwTitanNetServerInformation DeviceInfo
        {
            get
            {
                return serverInfo;
            }
            set
            {
                if (serverInfo != value)
                {
                    serverInfo = value;
                    UpdateSessionInfo();
                }
            }
        }

        /// <summary>
        /// Device fields are copied only when both DeviceInfo and ViewModel exist, so earlier
        /// values stay in place when DeviceInfo becomes null. The state is recomputed in every
        /// case.
        /// </summary>
        private void UpdateSessionInfo()
        {
            if (DeviceInfo != null
                && ViewModel != null)
            {
                ViewModel.BackupDeviceLegend = DeviceInfo.Legend;
                ViewModel.BackupDeviceHardwareType = DeviceInfo.HardwareIdentifier;
                ViewModel.Info = DeviceInfo.BackupTarget;
            }
            UpdateState();
        }

        public bool IsSyncing
        {
            get
            {
                return isSyncing;
            }
            // Set from the Syncing layout property; a change recomputes the state.
            set
            {
                if (isSyncing != value)
                {
                    isSyncing = value;
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Syncing overrides everything; otherwise a healthy Info gives Healthy, and a missing or
        /// unhealthy Info gives Error. For example, IsSyncing false with Info.IsHealthy true gives
        /// Healthy, and then setting IsSyncing to true gives Syncing.
        /// </summary>
        private void UpdateState()
        {
            if (ViewModel != null)
            {
                if (IsSyncing)
                {
                    ViewModel.State = TitanNetBackupConnectionState.Syncing;
                }
                else
                {
                    if (ViewModel.Info != null
                        && ViewModel.Info.IsHealthy)
                    {
                        ViewModel.State = TitanNetBackupConnectionState.Healthy;
                    }
                    else
                    {
                        ViewModel.State = TitanNetBackupConnectionState.Error;
                    }
                }
            }
        }

        /// <summary>
        /// ICommand for binding to the Leave Backup button on the UI layout.
        /// </summary>
        public static RoutedUICommand LeaveBackup;

        /// <summary>
        /// Each of the three Executed handlers only fires the event that has its command's name
        /// through ContextExecutor.
        /// </summary>
        private void LeaveBackupExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.BeginFireEvent("LeaveBackup");
        }

        /// <summary>
        /// ICommand for binding to the force sync button on the UI layout.
        /// </summary>
        public static RoutedUICommand SyncNow;

        private void SyncNowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.BeginFireEvent("SyncNow");
        }

        /// <summary>
        /// ICommand for binding to the Takeover button on the UI layout.
        /// </summary>
        public static RoutedUICommand TakeoverMaster;

        private void TakeoverMasterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.BeginFireEvent("TakeoverMaster");
        }
    }
}
