/*
 * Shows the handle connected to a sequence display as a replaceable view model, and flags whether
 * a handle is connected. Action parameter changes arrive through OnPropertyChanged. Controller
 * values are stored straight into fields, while handle and connection-type changes are queued onto
 * the UI thread with DispatchForUI. UpdateHandleViewModel builds a view model suited to the
 * handle's runtime type and passes it the controllers held at that moment. A controller that
 * arrives after the handle is therefore not given to the model already built. Setting HandleModel
 * also recomputes IsConnected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Stack;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("ConnectedSequenceDisplay")]
    public class ConnectedSequenceDisplay : SkinableScreenControl
    {
        /// <summary>
        /// Written by the HandleModel setter together with IsConnectedProperty, so the two stay in
        /// step.
        /// </summary>
        public static readonly DependencyProperty HandleModelProperty = DependencyProperty.Register("HandleModel", typeof(HandleViewModel), typeof(ConnectedSequenceDisplay));
        public static readonly DependencyProperty HandleTypeProperty = DependencyProperty.Register("HandleType", typeof(ConnectedHandleController.ConnectedHandleType), typeof(ConnectedSequenceDisplay));
        public static readonly DependencyProperty IsConnectedProperty = DependencyProperty.Register("IsConnected", typeof(bool), typeof(ConnectedSequenceDisplay));

        /// <summary>
        /// Each controller field holds the last value received for its property id, or null when
        /// that value was not of the expected type.
        /// </summary>
        protected ProfileController KeyProfileController;
        protected TimecodeController TimecodeController;
        protected SettingsController SettingsController;
        protected ChaseController ChaseController;

        static ConnectedSequenceDisplay()
        {
            // Makes the control look up the theme style keyed to its own type instead of the base
            // control's style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectedSequenceDisplay), new FrameworkPropertyMetadata(typeof(ConnectedSequenceDisplay)));
        }

        public ConnectedSequenceDisplay() : base()
        {
            // Template bindings resolve against this control's own properties.
            DataContext = this;
        }

        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            switch (e.PropertyId)
            {
                case "KeyProfileController":
                {
                    // The "as" cast stores null for a missing or mismatched value, and a
                    // HandleModel that was already built keeps the controller it was given.
                    KeyProfileController = e.NewValue as ProfileController;
                    break;
                }
                case "TimecodeController":
                {
                    TimecodeController = e.NewValue as TimecodeController;
                    break;
                }
                case "SettingsController":
                {
                    SettingsController = e.NewValue as SettingsController;
                    break;
                }
                case "ChaseController":
                {
                    ChaseController = e.NewValue as ChaseController;
                    break;
                }
                case "ConnectedHandle":
                {
                    // Queued onto the UI thread because the update sets dependency properties.
                    DispatchForUI(() => UpdateHandleViewModel(e.NewValue as Handle));
                    break;
                }
                case "ConnectedType":
                {
                    // Unboxing cast, so the value must be a ConnectedHandleType.
                    DispatchForUI(() => HandleType = (ConnectedHandleController.ConnectedHandleType)e.NewValue);
                    break;
                }
                default:
                {
                    break;
                }
            }
        }

        private void UpdateHandleViewModel(Handle handle)
        {
            // The same handle keeps the existing model. A null handle while the current model has
            // a null Handle also returns here, so no empty model is rebuilt.
            if (HandleModel != null && HandleModel.Handle == handle)
            {
                return;
            }

            // The previous model is disposed before it is replaced.
            HandleModel?.Dispose();

            var newModel = MakeViewModel(handle);

            newModel.KeyProfileController = KeyProfileController;
            newModel.Handle = handle;
            newModel.ShowHalo = HandleHaloView.Custom;

            HandleModel = newModel;
        }

        /// <summary>
        /// Checks cue list, then chase, then null. A null handle gets an empty HandleViewModel,
        /// which leaves IsConnected false. Any other handle gets the factory model keyed by its
        /// VirtualXmlNodeName.
        /// </summary>
        private HandleViewModel MakeViewModel(Handle handle)
        {
            switch (handle)
            {
                case CueListHandle _:
                    return new ConnectedCueListHandleViewModel(TimecodeController, SettingsController);
                case ChaseHandle _:
                    return new ConnectedChaseHandleViewModel(ChaseController);
                case null:
                    return new HandleViewModel();
                default:
                    return HandleGroupViewModel.CreateHandleViewModel(handle.VirtualXmlNodeName);
            }
        }

        public HandleViewModel HandleModel
        {
            get => GetValue(HandleModelProperty) as HandleViewModel;
            protected set
            {
                // IsConnected is true only when both the model and its Handle are non-null. For
                // example, a null handle produces a model whose Handle is null, so IsConnected is
                // false.
                SetValue(IsConnectedProperty, value != null && value.Handle != null);
                SetValue(HandleModelProperty, value);
            }
        }

        public ConnectedHandleController.ConnectedHandleType HandleType
        {
            get => (ConnectedHandleController.ConnectedHandleType)GetValue(HandleTypeProperty);
            protected set => SetValue(HandleTypeProperty, value);
        }


        public bool IsConnected
        {
            get => (bool)GetValue(IsConnectedProperty);
            protected set => SetValue(IsConnectedProperty, value);
        }
    }
}
