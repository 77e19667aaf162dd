namespace Weltezo.Screens.Touch.Controls
{
    using System.Windows;

    using Weltezo.Menus;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Wpf;
    using Weltezo.Screens.Touch.ViewModels;
    using Weltezo.Titan.Controllers.Handles;

    /// <summary>
    /// Code behind for a W-station control associates a Titan handle 
    /// with its view-model and optionally provides a user interface.
    /// </summary>
    [LayoutControl("TBarView")]
    public class TBarView : SkinableScreenControl
    {
        static TBarView()
        {
            // Override the default style
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TBarView), new FrameworkPropertyMetadata(typeof(TBarView)));
        }

        #region "Properties"

        /// <summary>
        /// Handle view model dependency property
        /// </summary>
        public static readonly DependencyProperty HandleViewModelProperty = DependencyProperty.Register("HandleViewModel", typeof(HandleViewModel), typeof(TBarView), new PropertyMetadata(null));

        /// <summary>
        /// Gets the handle view model dependency property
        /// </summary>
        public HandleViewModel HandleViewModel
        {
            get { return (HandleViewModel)this.GetValue(TBarView.HandleViewModelProperty); }
            set { this.SetValue(TBarView.HandleViewModelProperty, value); }
        }
        #endregion

        #region "Event Handling"

        /// <summary>
        /// Event for when the property is changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only changes to "Handle" rebuild the view model.
            if (e.PropertyId == "Handle")
            {
                this.UpdateHandleViewModel(e.NewValue as Handle);
            }
        }

        /// <summary>
        /// Update the handle view model for the changed handle
        /// </summary>
        /// <param name="handle">
        /// Handle
        /// </param>
        private void UpdateHandleViewModel(Handle handle)
        {
            // Calls from other threads are queued to the UI thread with BeginInvoke, so
            // HandleViewModel is not yet updated when such a call returns.
            if (this.Dispatcher.CheckAccess())
            {
                // Is the Handle different the what is in the viewmodel?
                if (this.HandleViewModel == null || this.HandleViewModel.Handle != handle)
                {
                    // The old view model is disposed before being replaced; an unchanged handle
                    // keeps the existing one.
                    if (this.HandleViewModel != null)
                    {
                        // Dispose View model
                        this.HandleViewModel.Dispose();
                    }

                    if (handle != null)
                    {
                        // Create the appropriate view model
                        this.HandleViewModel = HandleGroupViewModel.CreateHandleViewModel(handle.VirtualXmlNodeName);
                    }
                    else
                    {
                        // A null handle gets a plain HandleViewModel, so HandleViewModel is never
                        // null after an update.
                        this.HandleViewModel = new HandleViewModel();
                    }

                    this.HandleViewModel.Handle = handle;
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new System.Action<Handle>(this.UpdateHandleViewModel), handle);
            }
        }
        #endregion
    }
}
