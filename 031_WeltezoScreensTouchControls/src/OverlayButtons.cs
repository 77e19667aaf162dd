namespace Weltezo.Screens.Touch.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Weltezo.Menus.Providers;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Stack;
    using Weltezo.Screens.Layout.Wpf;

    /// <summary>
    /// Close workspace overlay control
    /// </summary>
    [LayoutControl("OverlayButtons")]
    internal class OverlayButtons : SkinableScreenControl
    {
        #region Event IDs

        /// <summary>
        /// Event to raise when closing the overlay
        /// </summary>
        private const string CloseOverlayEvent = "OpenWorkspaceOverlay.Close";

        /// <summary>
        /// Event to raise when pressing context overlays
        /// </summary>
        private const string OpenContextOverlayEvent = "OpenWorkspaceOverlay.OpenContextOverlay";

        /// <summary>
        /// Event to raise when pressing appearance overlays
        /// </summary>
        private const string OpenAppearanceOverlayEvent = "OpenWorkspaceOverlay.OpenAppearanceOverlay";

        /// <summary>
        /// Event to raise when pressing overview overlays
        /// </summary>
        private const string OpenWorkspaceOverlayEvent = "OpenWorkspaceOverlay.OpenWorkspaceOverlay";
        #endregion

        #region RoutedCommands

        /// <summary>
        /// Routed command to close the open window overlay
        /// </summary>
        public static RoutedUICommand CloseOverlay = new RoutedUICommand("Close the open overlay", "CloseOverlay", typeof(OverlayButtons));

        /// <summary>
        /// These commands act only where a binding exists; the constructor binds all four on this
        /// control.
        /// </summary>
        public static RoutedUICommand OpenContextOverlay = new RoutedUICommand("Open the context overlay", "OpenContextOverlay", typeof(OverlayButtons));
        
        public static RoutedUICommand OpenAppearanceOverlay = new RoutedUICommand("Open the appearance overlay", "OpenAppearanceOverlay", typeof(OverlayButtons));

        public static RoutedUICommand OpenWorkspaceOverlay = new RoutedUICommand("Open the workspace overlay", "OpenWorkspaceOverlay", typeof(OverlayButtons));
        #endregion

        /// <summary>
        /// Provider for actions specific to this screen
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();


        #region "Constructor"

        /// <summary>
        /// Static constructor
        /// </summary>
        static OverlayButtons()
        {
            // Override the default style
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OverlayButtons), new FrameworkPropertyMetadata(typeof(OverlayButtons)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OverlayButtons()
        {
            // Each binding routes to a static handler whose sender is this control, so commands
            // raised from inside its template reach it.
            this.CommandBindings.Add(new CommandBinding(OverlayButtons.CloseOverlay, OverlayButtons.CloseOverlayExecuted));
            this.CommandBindings.Add(new CommandBinding(OverlayButtons.OpenContextOverlay, OverlayButtons.OpenContextOverlayExecuted));
            this.CommandBindings.Add(new CommandBinding(OverlayButtons.OpenAppearanceOverlay, OverlayButtons.OpenAppearanceOverlayExecuted));
                        this.CommandBindings.Add(new CommandBinding(OverlayButtons.OpenWorkspaceOverlay, OverlayButtons.OpenWorkspaceOverlayExecuted));
            // RegisterInterfaces is virtual and called from the constructor, so an override runs
            // before the derived constructor body.
            this.RegisterInterfaces();
        }
        #endregion
        
        /// <summary>
        /// Register customer actions for this screen
        /// </summary>
        virtual protected void RegisterInterfaces()
        {
            // Without an executor, none of the four events is registered, nor is this control as a
            // provider.
            if (ProviderBase.Executor != null)
            {
                // Register location of the events
                this.Provider.TryRegisterEvent(OverlayButtons.CloseOverlayEvent);
                this.Provider.TryRegisterEvent(OverlayButtons.OpenContextOverlayEvent);
                this.Provider.TryRegisterEvent(OverlayButtons.OpenAppearanceOverlayEvent);
                this.Provider.TryRegisterEvent(OverlayButtons.OpenWorkspaceOverlayEvent);
                this.Provider.RegisterProvider(this);
            }
        }

        /// <summary>
        /// Gets or sets actions for this control
        /// </summary>
        public ActionProvider Provider
        {
            get
            {
                return this.actionProvider;
            }

            set
            {
                // Disposes the current provider before storing the new one, so the old instance
                // must not be used after assignment.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }
        
        #region "Event handling"

        /// <summary>
        /// Handle the closing of the overlay
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CloseOverlayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Senders that are not an OverlayButtons are ignored.
            var control = sender as OverlayButtons;
            if (control != null) control.RaiseCloseEvent(); ;
        }

        /// <summary>
        /// Handle the opening of context/selection overlay
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OpenContextOverlayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as OverlayButtons;
            if (control != null) control.RaiseOpenConextOverlayEvent();
        }

        /// <summary>
        /// Handle the opening of the apperance overlay
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OpenAppearanceOverlayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as OverlayButtons;
            if (control != null) control.RaiseOpenAppearanceOverlayEvent();
        }

        /// <summary>
        /// Handle the opening of the overview overlay
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OpenWorkspaceOverlayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as OverlayButtons;
            if (control != null) control.RaiseOpenWorkspaceOverlayEvent();
        }
        #endregion

        #region Action Handlers

        /// <summary>
        /// Raise the event to close the overlay
        /// </summary>
        private void RaiseCloseEvent()
        {
            // Uses the same "OpenWorkspaceOverlay.Close" id as OpenWorkspaceOverlay, so both
            // controls raise one close event.
            this.Provider.BeginFireEvent(OverlayButtons.CloseOverlayEvent);
        }

        /// <summary>
        /// Raise the event to open the context overlay
        /// </summary>
        private void RaiseOpenConextOverlayEvent()
        {
            this.Provider.BeginFireEvent(OverlayButtons.OpenContextOverlayEvent);
        }

        /// <summary>
        /// Raise the event to open the appearance overlay
        /// </summary>
        private void RaiseOpenAppearanceOverlayEvent()
        {
            this.Provider.BeginFireEvent(OverlayButtons.OpenAppearanceOverlayEvent);
        }

        /// <summary>
        /// Raise the event to open the overview overlay
        /// </summary>
        private void RaiseOpenWorkspaceOverlayEvent()
        {
            this.Provider.BeginFireEvent(OverlayButtons.OpenWorkspaceOverlayEvent);
        }
        #endregion

        public static readonly DependencyProperty ContextOverlayProperty = DependencyProperty.Register("ContextOverlay", typeof(bool), typeof(OverlayButtons), new UIPropertyMetadata(false));

        public bool ContextOverlay
        {
            get { return (bool)GetValue(OverlayButtons.ContextOverlayProperty); }
            set { SetValue(OverlayButtons.ContextOverlayProperty, value); }
        }

        /// <summary>
        /// Defaults to OverlayModes.None.
        /// </summary>
        public static readonly DependencyProperty OverlayModeProperty = DependencyProperty.Register("OverlayMode", typeof(OverlayModes), typeof(OverlayButtons), new UIPropertyMetadata(OverlayModes.None));

        public OverlayModes OverlayMode
        {
            get { return (OverlayModes)GetValue(OverlayButtons.OverlayModeProperty); }
            set { SetValue(OverlayButtons.OverlayModeProperty, value); }
        }
    }
}
