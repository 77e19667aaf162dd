/*
 * Touch-screen layout control that shows physical DMX outputs, registered under its control id and
 * styled by its own default style. It creates an OutputViewViewModel as its data context, forwards
 * selection-changed events from selection areas to it, passes the context executor on as the view
 * model's Menus and copies named entries from its Properties onto the view model. Disposal
 * disposes the view model, which stops the output controller, and then the action provider.
 */
using System.Windows;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console.Dmx;

namespace Weltezo.Screens.Touch.Controls.PhysicalOutputView
{
    [LayoutControl(PhysicalOutputView.ControlId)]
    public class PhysicalOutputView : SkinableScreenControl
    {
        public const string ControlId = "physicalOutputControl";

        static PhysicalOutputView()
        {
            // Points the default style key at this type so the theme style for PhysicalOutputView
            // is used instead of the base control's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PhysicalOutputView), new FrameworkPropertyMetadata(typeof(PhysicalOutputView)));
        }

        public PhysicalOutputView()
        {
            this.ViewModel = new OutputViewViewModel();
            this.DataContext = this.ViewModel;
            // Selection-changed routed events from a ViewModelSelectionArea within this control
            // are handed to SelectionChanged.
            this.AddHandler(ViewModelSelectionArea.SelectionChangedEvent, new ViewModelSelectionChangedEventHandler(this.SelectionChanged));
            this.RegisterInterfaces();
        }

        public override ContextExecutor ContextExecutor
        {
            get
            {
                return base.ContextExecutor;
            }

            set
            {
                base.ContextExecutor = value;
                // The view model's commands fire their events through Menus, so they stay inert
                // until this setter runs.
                this.ViewModel.Menus = value;
            }
        }

        private void SelectionChanged(object sender, ViewModelSelectionEventArgs e)
        {
            this.ViewModel.OnSelection(e.Selection, e.Preview);
        }

        internal OutputViewViewModel ViewModel { get; set; }

        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// A provider for any action menus
        /// </summary>
        protected ActionProvider Provider
        {
            get => this.actionProvider;
            set
            {
                // The previous provider is disposed before being replaced.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }

        protected virtual void RegisterInterfaces()
        {
            // Event names are registered only when a shared executor exists.
            if (ProviderBase.Executor != null)
            {
                this.Provider.TryRegisterEvent("BeginAcnPatch");
                this.Provider.TryRegisterEvent("BeginTitanPatch");
                this.Provider.TryRegisterEvent("OutputsSelected");
            }
        }

        protected override void OnPropertiesChanged()
        {
            // May be called from any thread; off the UI thread it requeues itself on the
            // dispatcher and returns, so the view model is touched only on the UI thread.
            if (this.Dispatcher.CheckAccess())
            {
                base.OnPropertiesChanged();

                if (this.Properties != null)
                {
                    this.SyncProperties();
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
            }
        }

        protected virtual void SyncProperties()
        {
            // Each key is optional. Controllers are taken with as, so a value of the wrong type
            // assigns null; the boolean entries are cast directly and throw if the value is not a
            // bool.
            if (this.Properties.TryGetValue("DmxController", out ActionParameter param1))
            {
                this.ViewModel.DmxController = param1.Value as DmxController;
            }

            if (this.Properties.TryGetValue("OutputController", out ActionParameter param2))
            {
                // Starting the output controller may queue a refresh, but that runs on this same
                // dispatcher after this method returns, by which time DeviceController below has
                // been assigned if present.
                this.ViewModel.OutputController = param2.Value as PhysicalOutputController;
            }

            if (this.Properties.TryGetValue("DeviceController", out ActionParameter param3))
            {
                this.ViewModel.DeviceController = param3.Value as DeviceInformationController;
            }

            if (this.Properties.TryGetValue("DmxEnabled", out ActionParameter param4))
            {
                // Passed as a non-user change so the value pushed in is not echoed back as an
                // EnableDmx event.
                this.ViewModel.SetDmxUserEnabled((bool)param4.Value, false);
            }

            if (this.Properties.TryGetValue("TitanPatchActive", out ActionParameter param5))
            {
                this.ViewModel.TitanPatchActive = (bool)param5.Value;
            }

            if (this.Properties.TryGetValue("AcnPatchActive", out ActionParameter param6))
            {
                this.ViewModel.AcnPatchActive = (bool)param6.Value;
            }

            if (this.Properties.TryGetValue("AcnDeleteActive", out ActionParameter param7))
            {
                this.ViewModel.AcnDeleteActive = (bool)param7.Value;
            }
        }

        public override void Dispose()
        {
            this.ViewModel.Dispose();
            this.actionProvider?.Dispose();
            base.Dispose();
        }
    }
}
