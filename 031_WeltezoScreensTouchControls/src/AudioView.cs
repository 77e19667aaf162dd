/*
 * Touch control for audio settings. The constructor creates an AudioViewViewModel as the
 * DataContext and builds a Prism DelegateCommand that turns a chosen PanelBandViewModel into an
 * AudioWindow.PanelBandSelected event. It also registers that event with the ActionProvider. When
 * layout properties change, SyncProperties copies the audio controller, trigger flag, gain level
 * and auto-gain mode into the view model on the UI thread, then lets the view model sync itself.
 */
using System.Windows;
using System.Windows.Input;
using Weltezo.Screens.Touch.Controls;
using Weltezo.Screens.Touch.Controls.Audio;
using Weltezo.Titan.Controllers.Console;
using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl(ControlId)]
    public class AudioView : SkinableScreenControl
    {
        public const string ControlId = "AudioControl";
        protected ActionProvider actionProvider = new ActionProvider();
        internal AudioViewViewModel ViewModel { get; set; }
        private ICommand panelBandSelected;
        static AudioView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AudioView), new FrameworkPropertyMetadata(
                typeof(AudioView)));
        }

        public AudioView()
        {
            this.ViewModel = new AudioViewViewModel();
            this.DataContext = this.ViewModel;

            // The command hands the bound PanelBandViewModel straight to FirePanelBandSelected.
            this.PanelBandSelectedCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<PanelBandViewModel>(FirePanelBandSelected);

            RegisterInterfaces();
        }

        protected ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }
            // Disposes the current provider before keeping the new one.
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        public void RegisterInterfaces()
        {
            // Registration is skipped while no static Executor exists, so the event is registered
            // only if one was set before construction.
            if (ProviderBase.Executor != null)
            {
                Provider.TryRegisterEvent("AudioWindow.PanelBandSelected");
            }
        }

        protected override void OnPropertiesChanged()
        {
            // Off the UI thread the call reposts itself, so base handling and syncing both run on
            // the dispatcher thread.
            if (Dispatcher.CheckAccess())
            {
                base.OnPropertiesChanged();

                if (Properties != null)
                {
                    this.SyncProperties();
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged)); 
            }
        }

        /// <summary>
        /// Each key is optional. A present value must have the exact boxed type, float for
        /// GainLevel and bool for the two flags, or its cast throws. The view model's own
        /// SyncProperties runs last, after all values are in.
        /// </summary>
        protected virtual void SyncProperties()
        {

            ActionParameter action;

            if (this.Properties.TryGetValue("AudioController", out action))
            {
                this.ViewModel.Audio = action.Value as AudioController;
            }

            if (this.Properties.TryGetValue("AudioTriggersEnabled", out action))
            {
                this.ViewModel.AudioEnabled = (bool)action.Value;
            }

            if (this.Properties.TryGetValue("GainLevel", out action))
            {
                this.ViewModel.GainModel.GainLevel = (float)action.Value;
            }

            if (this.Properties.TryGetValue("AutoGain", out action))
            {
                this.ViewModel.GainModel.AutoMode = (bool)action.Value;
            }

            ViewModel.SyncProperties();

        }

        private void FirePanelBandSelected(PanelBandViewModel model)
        {
            // With no ContextExecutor the selection is dropped without any event.
            if (this.ContextExecutor != null)
            {
                this.ContextExecutor.FireEvent("AudioWindow.PanelBandSelected", new ActionParameter("panelId", model.PanelId), new ActionParameter("frequencyBand", model.FrequencyBand));
            }
        }

        public ICommand PanelBandSelectedCommand 
        {
            get { return panelBandSelected; }
            set { panelBandSelected = value; }
        }

        public override void Dispose()
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.Dispose();
                this.ViewModel = null;
            }

            base.Dispose();
        }
    }
}
