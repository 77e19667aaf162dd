/*
 * Shows and loads show files through a layout control registered as "showFileBrowser", backed by a
 * ShowFileBrowserViewModel. User commands become named events fired through the ContextExecutor,
 * and those names must match the ones registered in RegisterInterfaces. Loading takes two steps:
 * Open, or a second tap on the selected version, only switches the view model into confirm mode,
 * and ConfirmLoad then fires the load event. Drive, show and version choices are reported as
 * events rather than written into the view model. State coming back through OnPropertyChanged is
 * moved onto the UI thread and copied into view model flags.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Weltezo.Screens.Layout;
using Weltezo.Acw.Titan.Show;
using Weltezo.Titan.Controllers;
using Weltezo.Menus.Providers;
using Weltezo.Menus;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.ShowFileBrowser;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("showFileBrowser")]
    public class ShowFileBrowserControl : ShowFileBrowserControlBase
    {
        #region Commands

        /// <summary>
        /// Created once in the static constructor; each instance binds them to its own handlers in
        /// the instance constructor.
        /// </summary>
        public static RoutedUICommand ConfirmLoad;
        public static RoutedUICommand CancelLoad;
        public static RoutedUICommand SetTypeFilter;
        public static RoutedUICommand ImportShow;

        #endregion

        #region Static constructor

        static ShowFileBrowserControl()
        {
            ConfirmLoad = new RoutedUICommand("Confirm Load", "ConfirmLoad", typeof(ShowFileBrowserControl));
            CancelLoad = new RoutedUICommand("Cancel Load", "CancelLoad", typeof(ShowFileBrowserControl));
            SetTypeFilter = new RoutedUICommand("Filter Type", "SetTypeFilter", typeof(ShowFileBrowserControl));
            ImportShow = new RoutedUICommand("Import", "ImportShow", typeof(ShowFileBrowserControl));

            // Makes WPF look up the default template keyed by this type instead of the base
            // control's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShowFileBrowserControl), new FrameworkPropertyMetadata(typeof(ShowFileBrowserControl)));
        }

        #endregion

        #region Constructors
		
        public ShowFileBrowserControl()
        {
            // Each handler below casts ViewModel to ShowFileBrowserViewModel, so assigning any
            // other type here would make those casts throw.
            ViewModel = new ShowFileBrowserViewModel();

            // Open is routed to the load-confirm step, and the custom commands are routed to their
            // handlers below.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, LoadExecuted));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveExecuted));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, SaveAsExecuted));
            this.CommandBindings.Add(new CommandBinding(ShowFileBrowserControl.SetTypeFilter, SetTypeFilterExecuted));
            this.CommandBindings.Add(new CommandBinding(ShowFileBrowserControl.ImportShow, ImportShowExecuted));
            this.CommandBindings.Add(new CommandBinding(ShowFileBrowserControl.ConfirmLoad, ConfirmLoadExecuted));
            this.CommandBindings.Add(new CommandBinding(ShowFileBrowserControl.CancelLoad, CancelLoadExecuted));

            this.RegisterInterfaces();
        }

        #endregion

        #region Protected methods

        protected override void RegisterInterfaces()
        {
            base.RegisterInterfaces();

            // Registration is skipped entirely when no static executor exists. The names must
            // match the strings passed to BeginFireEvent exactly.
            if (ProviderBase.Executor != null)
            {
                Provider.TryRegisterEvent("ShowFileBrowser.LoadShow");
                Provider.TryRegisterEvent("ShowFileBrowser.ImportShow");

                Provider.TryRegisterEvent("ShowFileBrowser.LoadDmxSettingsChanged");
                Provider.TryRegisterEvent("ShowFileBrowser.ForceLoadXMLChanged");
                Provider.TryRegisterEvent("ShowFileBrowser.SelectedVersionChanged");

                Provider.TryRegisterEvent("ShowFileBrowser.SelectedDriveChanged");
                Provider.TryRegisterEvent("ShowFileBrowser.SelectedShowChanged");
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Forwards the executor to the view model as well, so the control and its view model use
        /// the same one; the getter returns the base value.
        /// </summary>
        public override ContextExecutor ContextExecutor
        {
            get { return base.ContextExecutor; }
            set
            {
                base.ContextExecutor = value;
                this.ViewModel.ContextExecutor = value;
            }
        }

        #endregion

        #region Command handlers

        private void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void SaveAsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void LoadExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            LoadSelectedVersion();
        }

        /// <summary>
        /// Does not load anything. It only puts the view model into confirm mode, and does nothing
        /// when no version is selected.
        /// </summary>
        private void LoadSelectedVersion()
        {
            if (this.ViewModel.SelectedVersion != AcwPathDeviceKey.Empty)
            {
                ((ShowFileBrowserViewModel)ViewModel).LoadConfirmMode = true;
            }
        }

        /// <summary>
        /// Performs the actual load by firing LoadShow with the selected path device. Nothing
        /// happens with an empty selection.
        /// </summary>
        private void ConfirmLoadExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (ViewModel.SelectedVersion != AcwPathDeviceKey.Empty)
            {
                ContextExecutor.BeginFireEvent("ShowFileBrowser.LoadShow", new ActionParameter("pathDevice", ViewModel.SelectedVersion));
            }
        }

        private void CancelLoadExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((ShowFileBrowserViewModel)ViewModel).LoadConfirmMode = false;
        }

        /// <summary>
        /// The parameter must be a ShowTypeFilterViewModel: any other type fails the cast, and null
        /// throws on reading Id.
        /// </summary>
        private void SetTypeFilterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((ShowFileBrowserViewModel)ViewModel).TypeFilter = ((ShowTypeFilterViewModel)e.Parameter).Id; 
        }

        /// <summary>
        /// Reports the chosen drive's path key as an event instead of changing the view model here.
        /// </summary>
        protected override void SetDriveFilterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.BeginFireEvent("ShowFileBrowser.SelectedDriveChanged",
                new ActionParameter("drive", ((DriveFilterViewModel)e.Parameter).DrivePathKey));
        }

        /// <summary>
        /// A tap on the version that is already selected acts as a second tap: it starts the
        /// load-confirm step when IsLoadAvailable is set and an import otherwise. A tap on a
        /// different version only fires SelectedVersionChanged, because this method never sets
        /// SelectedVersion itself.
        /// </summary>
        protected override void SelectVersionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            AcwPathDeviceKey version = ((ShowVersionViewModel)e.Parameter).Info.PathDevice;

            if (this.ViewModel.SelectedVersion == version)
            {
                if (((ShowFileBrowserViewModel)ViewModel).IsLoadAvailable)
                {
                    this.LoadSelectedVersion();
                }
                else
                {
                    this.ImportSelectedVersion();
                }
            }
            else
            {
                ContextExecutor.BeginFireEvent("ShowFileBrowser.SelectedVersionChanged", new ActionParameter("version", version));
            }
        }

        /// <summary>
        /// Sends only the show's name; the view model's selection is not touched here.
        /// </summary>
        protected override void SelectShowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.BeginFireEvent("ShowFileBrowser.SelectedShowChanged",
                new ActionParameter("showName", ((ShowFileViewModel)e.Parameter).Name));
        }

        private void ImportShowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ImportSelectedVersion();
        }

        /// <summary>
        /// Passes the selected path device and its Path as the file name. Unlike loading there is
        /// no confirm step, and an empty selection does nothing.
        /// </summary>
        private void ImportSelectedVersion()
        {
            if (ViewModel.SelectedVersion != AcwPathDeviceKey.Empty)
            {
                ContextExecutor.BeginFireEvent("ShowFileBrowser.ImportShow", new ActionParameter("pathDevice", ViewModel.SelectedVersion),
                                                    new ActionParameter("fileName", ViewModel.SelectedVersion.Path));
            }
        }

        #endregion

        #region OnPropertyChanged

        /// <summary>
        /// Changes can arrive off the UI thread. In that case the call re-queues itself on the
        /// dispatcher with the same arguments, so the base handling and the switch always run on
        /// the UI thread. Ids not listed in the switch get only the base handling.
        /// </summary>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            // For the listed ids, NewValue must be a bool; any other value fails the unboxing
            // cast, and that exception, like any other here, is logged instead of propagated.
            try
            {
                if (this.Dispatcher.CheckAccess())
                {
                    base.OnPropertyChanged(e);

                    switch (e.PropertyId)
                    {
                        case "IsLoadAvailable":
                            ((ShowFileBrowserViewModel)ViewModel).IsLoadAvailable = (bool)e.NewValue;
                            break;

                        case "LoadDmxSettings":
                            ((ShowFileBrowserViewModel)ViewModel).LoadDMXFlag = (bool)e.NewValue;
                            break;

                        case "DeveloperMode":
                            ((ShowFileBrowserViewModel)ViewModel).DeveloperMode = (bool)e.NewValue;

                            break;

                        case "ForceLoadXML":
                            ((ShowFileBrowserViewModel)ViewModel).ForceLoadXMLFlag = (bool)e.NewValue;

                            break;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new OnPropertyChangedHandler(OnPropertyChanged), e);
                }
            }
            catch (Exception ex)
            {
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        #endregion
    }
}
