/*
 * A show-file browser page for capture settings, built on ShowFileBrowserControlBase with a
 * CaptureShowBrowserViewModel. The open, Export and Wipe commands become named events fired
 * through ContextExecutor, and the executor is handed on to the view model so both fire through
 * the same one. An AutoUpdate value from the layout Properties is copied, on the UI thread, into a
 * dependency property whose change fires the AutoUpdate event.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Weltezo.Acw.Titan.Show;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("CaptureSettingsShow")]
    public class CaptureSettingsShowControl : ShowFileBrowserControlBase
    {

        /// <summary>
        /// Defaults to true. The change callback fires only on a real change, so a Properties value
        /// of true on the first sync fires no event.
        /// </summary>
        public static readonly DependencyProperty AutoUpdateProperty =
            DependencyProperty.Register("AutoUpdate", typeof(bool), typeof(CaptureSettingsShowControl),
                new UIPropertyMetadata(true, AutoUpdateProperty_Changed));

        public CaptureSettingsShowControl() : base()
        {
            this.ViewModel = new CaptureShowBrowserViewModel();
            // Importing is wired to the standard ApplicationCommands.Open command.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, ImportExecuted));
            this.CommandBindings.Add(new CommandBinding(Export, ExportExecuted));
            this.CommandBindings.Add(new CommandBinding(Wipe, WipeExecuted));
        }

        /// <summary>
        /// The base registrations run first, then the four events this page fires; nothing is
        /// registered when no static executor exists.
        /// </summary>
        protected override void RegisterInterfaces()
        {
            base.RegisterInterfaces();

            if (Weltezo.Menus.Providers.ProviderBase.Executor != null)
            {
                this.Provider.TryRegisterEvent("CaptureSettingsShow.ImportSelectedVersion");
                this.Provider.TryRegisterEvent("CaptureSettingsShow.ExportCurrentShow");
                this.Provider.TryRegisterEvent("CaptureSettingsShow.Wipe");
                this.Provider.TryRegisterEvent("CaptureSettingsShow.AutoUpdate");
            }
        }

        public void CheckPropertiesChanged()
        {
            this.OnPropertiesChanged();
        }

        /// <summary>
        /// Same pattern as the cameras control: keys present are copied with a hard bool cast, and
        /// off the UI thread the method reposts itself through BeginInvoke.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                if (this.Dispatcher.CheckAccess())
                {
                    if (this.Properties.ContainsKey("AutoUpdate"))
                    {
                        this.AutoUpdate = (bool)this.Properties["AutoUpdate"].Value;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke((VoidHandler)this.OnPropertiesChanged);
                }
            }
        }

        #region Public Properties

        public static RoutedUICommand Import = new RoutedUICommand("Import", "Import", typeof(CaptureSettingsShowControl));
        public static RoutedUICommand Export = new RoutedUICommand("Export", "Export", typeof(CaptureSettingsShowControl));
        public static RoutedUICommand Wipe = new RoutedUICommand("Wipe", "Wipe", typeof(CaptureSettingsShowControl));

        /// <summary>
        /// The setter forwards the new executor to the view model so the events it fires go through
        /// the same executor as this control.
        /// </summary>
        public override ContextExecutor ContextExecutor
        {
            get { return base.ContextExecutor; }
            set
            {
                base.ContextExecutor = value;
                this.ViewModel.ContextExecutor = this.ContextExecutor;
            }
        }

        public bool AutoUpdate
        {
            get { return (bool)this.GetValue(AutoUpdateProperty); }
            set { SetValue(AutoUpdateProperty, value); }
        }

        /// <summary>
        /// Fires for every real change, whether it comes from a binding or from
        /// OnPropertiesChanged, and carries the new value.
        /// </summary>
        private static void AutoUpdateProperty_Changed(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var showBrowser = depObj as CaptureSettingsShowControl;
            if (showBrowser != null)
            {
                showBrowser.ContextExecutor.BeginFireEvent("CaptureSettingsShow.AutoUpdate", new ActionParameter("autoUpdate", (bool)e.NewValue));
            }
        }
        #endregion

        #region Static Constructor

        static CaptureSettingsShowControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CaptureSettingsShowControl), new FrameworkPropertyMetadata(typeof(CaptureSettingsShowControl)));
        }

        #endregion

        #region Public Methods

        internal void RefreshShows()
        {
            // Repopulates the view model's show list.
            this.ViewModel.Fill();
        }

        #endregion

        #region Command Handlers

        private void ImportExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Imports only when a concrete version is selected, not Empty or All. The selection is
            // then reset to Empty through a second event.
            if (this.ViewModel.SelectedVersion != AcwPathDeviceKey.Empty && this.ViewModel.SelectedVersion != AcwPathDeviceKey.All)
            {
                this.ContextExecutor.BeginFireEvent("CaptureSettingsShow.ImportSelectedVersion", new ActionParameter("theatrePath", this.ViewModel.SelectedVersion.Path));

                this.ContextExecutor.BeginFireEvent("ShowFileBrowser.SelectedVersionChanged", new ActionParameter("version", AcwPathDeviceKey.Empty));
            }
        }

        private void ExportExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The show name comes from the provider property "Show.SaveShowName" with a hard
            // string cast. A DriveFilter of All is replaced by the show's local data path, so
            // export always targets a specific location.
            var saveName = (string)this.Provider.GetProperty("Show.SaveShowName").Value;
            var filter = this.ViewModel.DriveFilter;
            if (filter == AcwPathDeviceKey.All)
            {
                filter = this.ViewModel.Show.LocalShowDataPath;
            }
            this.ContextExecutor.BeginFireEvent("CaptureSettingsShow.ExportCurrentShow", new ActionParameter("driveFilter", filter),
                new ActionParameter("showName", saveName), new ActionParameter("finishAction", (Action)delegate
                {
                    // The finish callback may arrive off the UI thread, so the list refill is
                    // marshalled back with Invoke.
                    this.Dispatcher.Invoke((Action)delegate { this.ViewModel.Fill(); });
                }));
        }

        private void WipeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.BeginFireEvent("CaptureSettingsShow.Wipe");
        }


        #endregion
    }
}
