/*
 * Shows a timecode with play/pause, reset, enable/disable and source-selection buttons on a touch
 * screen. Values arrive through OnPropertiesChanged, which moves to the dispatcher thread and
 * copies each property it finds into the dependency properties the skin binds to. User commands do
 * not change those values; each one fires a named event through ContextExecutor, and the
 * constructor registers those events with the action provider. SelectedSource is derived from
 * Source and AvailableSources by UpdateSelectedSource, so the source list is applied before Source
 * when both arrive in one batch.
 */
namespace Weltezo.Screens.Touch.Controls
{
    #region Using Statements

    #region System

    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    #endregion System

    #region External

    #endregion External

    #region Internal

    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.Menus.Providers;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Wpf;

    #endregion Internal

    #endregion Using Statements

    [LayoutControlAttribute("TimecodeDisplay")]
    public class TimecodeDisplay : SkinableScreenControl
    {
        #region Private Members

        /// <summary>
        /// Owned by this control; replace it only through Provider, whose setter disposes the
        /// previous instance.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Maps each timecode source to its display name. It is null until a property supplies it,
        /// and UpdateSelectedSource finds names here.
        /// </summary>
        private Dictionary<AcwTimecodeSource, string> availableSources;
        #endregion Private Members

        #region Static Constructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static TimecodeDisplay()
        {
            // The default pair (None, empty string) gives bindings a value before any source list
            // arrives.
            SelectedSourceProperty = DependencyProperty.Register("SelectedSource", typeof(KeyValuePair<AcwTimecodeSource, string>), typeof(TimecodeDisplay), new UIPropertyMetadata(new KeyValuePair<AcwTimecodeSource, string>(AcwTimecodeSource.None, string.Empty)));
            // Paused starts true, so the first PlayPause command fires OnPlay.
            PausedProperty = DependencyProperty.Register("Paused", typeof(bool), typeof(TimecodeDisplay), new UIPropertyMetadata(true));
            ControlsEnabledProperty = DependencyProperty.Register("ControlsEnabled", typeof(bool), typeof(TimecodeDisplay), new UIPropertyMetadata(false));

            EnabledProperty = DependencyProperty.Register("Enabled", typeof(bool), typeof(TimecodeDisplay), new UIPropertyMetadata(true));
            // Until a "LiveTime" property arrives, the display shows the text of the Custom enum
            // member.
            LiveTimeProperty = DependencyProperty.Register("LiveTime", typeof(string), typeof(TimecodeDisplay), new UIPropertyMetadata(AcwTimecodeSource.Custom.ToString()));

            // Commands
            playPauseCommand = new RoutedUICommand("PlayPause", "PlayPauseCommand", typeof(TimecodeDisplay));
            resetCommand = new RoutedUICommand("Reset", "ResetCommand", typeof(TimecodeDisplay));
            enabledDisabledCommand = new RoutedUICommand("enabledDisabed", "enabledDisabledCommand", typeof(TimecodeDisplay));
            changeSourceCommand = new RoutedUICommand("ChangeSource", "ChangeSourceCommand", typeof(TimecodeDisplay));

            // Points the default style key at this type, so a style keyed by TimecodeDisplay in
            // the skin applies to the control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimecodeDisplay), new FrameworkPropertyMetadata(typeof(TimecodeDisplay)));
        }


        #endregion Static Constructors

        #region Constructor/Destructor

        /// <summary>
        /// The default constructor
        /// </summary>
        public TimecodeDisplay()
        {
            // Events are registered before any command binding exists, so no handler can fire an
            // unregistered event from this constructor.
            RegisterInterfaces();

            this.CommandBindings.Add(new CommandBinding(TimecodeDisplay.PlayPauseCommand, PlayPauseExecuted));
            this.CommandBindings.Add(new CommandBinding(TimecodeDisplay.ResetCommand, ResetExecuted));
            this.CommandBindings.Add(new CommandBinding(TimecodeDisplay.EnabledDisabledCommand, EnabledDisabledExecuted));
            this.CommandBindings.Add(new CommandBinding(TimecodeDisplay.ChangeSourceCommand, ChangeSourceExecuted));


        }


        #endregion Constructor/Destructor

        #region Providers

        protected ActionProvider Provider
        {
            get { return actionProvider; }

            set
            {
                // The old provider is disposed before the swap; assigning null disposes the
                // current provider and leaves none.
                if (actionProvider != null)
                    actionProvider.Dispose();

                actionProvider = value;
            }
        }

        private void RegisterInterfaces()
        {
            // With no executor present, none of the six events is registered, and this class does
            // not try again later.
            if (ProviderBase.Executor != null)
            {
                Provider.TryRegisterEvent("Timecode.Display.OnPlay");
                Provider.TryRegisterEvent("Timecode.Display.OnPause");
                Provider.TryRegisterEvent("Timecode.Display.OnEnable");
                Provider.TryRegisterEvent("Timecode.Display.OnDisable");
                Provider.TryRegisterEvent("Timecode.Display.OnReset");
                Provider.TryRegisterEvent("Timecode.Display.OnSourceChanged");
            }

        }

        public Dictionary<AcwTimecodeSource, string> AvailableSources
        {
            get { return availableSources; }
            set
            {
                // This is a reference comparison, so assigning the same dictionary instance after
                // changing its contents does not refresh SelectedSource.
                if(value != availableSources)
                {
                    availableSources = value;
                    UpdateSelectedSource();
                }
            }
        }

        public static readonly DependencyProperty LiveTimeProperty;
        public string LiveTime
        {
            get { return (string)GetValue(LiveTimeProperty); }
            set { SetValue(LiveTimeProperty, value); }
        }
        /// <summary>
        /// Runs only on the dispatcher thread and otherwise queues itself there asynchronously.
        /// Example: with Source = X and AvailableSources = {X: "Name"}, SelectedSource becomes (X,
        /// "Name"). If the dictionary is null or lacks X, SelectedSource keeps its previous value.
        /// </summary>
        private void UpdateSelectedSource()
        {
            if(Dispatcher.CheckAccess())
            {
                string name = string.Empty;
                if (AvailableSources != null && AvailableSources.TryGetValue(this.source, out name))
                {
                    this.SelectedSource = new KeyValuePair<AcwTimecodeSource, string>(source, name);
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(UpdateSelectedSource));
            }
        }

        #region Current Source and Selected Source
        /// <summary>
        /// A plain field, not a dependency property; changing it starts a name lookup only once a
        /// source dictionary exists.
        /// </summary>
        AcwTimecodeSource source;
        /// <summary>
        /// The currently selected timecode source.
        /// </summary>
        public AcwTimecodeSource Source
        {
            get { return source; }
            set
            {
                if (source != value)
                {
                    source = value;
                    if (AvailableSources != null)
                    {
                        UpdateSelectedSource();
                    }
                }
            }
        }

        public static readonly DependencyProperty SelectedSourceProperty;
        public KeyValuePair<AcwTimecodeSource, string> SelectedSource
        {
            get { return (KeyValuePair<AcwTimecodeSource, string>)GetValue(SelectedSourceProperty); }
            set { SetValue(SelectedSourceProperty, value); }
        }
        #endregion

        public static readonly DependencyProperty ControlsEnabledProperty;
        public bool ControlsEnabled
        {
            get { return (bool)GetValue(ControlsEnabledProperty); }
            set { SetValue(ControlsEnabledProperty, value); }
        }

        public static readonly DependencyProperty EnabledProperty;
        public bool Enabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        public static readonly DependencyProperty PausedProperty;
        public bool Paused
        {
            get { return (bool)GetValue(PausedProperty); }
            set { SetValue(PausedProperty, value); }
        }

        static RoutedUICommand playPauseCommand;
        public static RoutedUICommand PlayPauseCommand
        {
            get { return playPauseCommand; }
        }

        static RoutedUICommand resetCommand;
        public static RoutedUICommand ResetCommand
        {
            get { return resetCommand; }
        }

        static RoutedUICommand enabledDisabledCommand;
        public static RoutedUICommand EnabledDisabledCommand
        {
            get { return enabledDisabledCommand; }
        }

        static RoutedUICommand changeSourceCommand;
        public static RoutedUICommand ChangeSourceCommand
        {
            get { return changeSourceCommand; }
        }

        private void PlayPauseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Chooses the event from the current Paused value and does not flip Paused itself. The
            // flag changes only when a "Paused" property arrives.
            if (Paused)
            {
                this.ContextExecutor.FireEvent("Timecode.Display.OnPlay");
            }
            else
            {
                this.ContextExecutor.FireEvent("Timecode.Display.OnPause");
            }
        }
        private void ResetExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.FireEvent("Timecode.Display.OnReset");
        }
        private void EnabledDisabledExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Enabled true fires OnDisable and false fires OnEnable; the Enabled flag itself is
            // left as is.
            if (Enabled)
            {
                this.ContextExecutor.FireEvent("Timecode.Display.OnDisable");
            }
            else
            {
                this.ContextExecutor.FireEvent("Timecode.Display.OnEnable");
            }
        }

        private void ChangeSourceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be a boxed AcwTimecodeSource. Another type throws
            // InvalidCastException, and null throws NullReferenceException when unboxed.
            AcwTimecodeSource source = (AcwTimecodeSource)e.Parameter;
            this.ContextExecutor.FireEvent("Timecode.Display.OnSourceChanged", new ActionParameter("source", source));
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            // Off the dispatcher thread the whole method is re-queued, so base.OnPropertiesChanged
            // runs again on the UI thread.
            if(Dispatcher.CheckAccess())
            {
                if (Properties != null)
                {
                    string time = string.Empty;
                    if(TryGetPropertyString("LiveTime", out time))
                    {
                        this.LiveTime = time;
                    }

                    // The one local is reused for Enabled, Paused and ControlsEnabled; each flag
                    // is set only when its key is present.
                    bool enabled = false;
                    if (TryGetPropertyBoolean("Enabled", out enabled))
                    {
                        Enabled = enabled;
                    }

                    if (TryGetPropertyBoolean("Paused", out enabled))
                    {
                        Paused = enabled;
                    }
                    
                    // AvailableSources is applied before Source, so a new source in the same batch
                    // finds its name. Example: with the list {A: "Alpha"} and Source A arriving
                    // together, SelectedSource becomes (A, "Alpha") in one pass.
                    if(Properties.ContainsKey("AvailableSources"))
                    {
                        // A value that is not this dictionary type throws here, and Source and
                        // ControlsEnabled are then skipped.
                        this.AvailableSources = (Dictionary<AcwTimecodeSource, string>)Properties["AvailableSources"].Value;
                    }
                    if(Properties.ContainsKey("Source"))
                    {
                        this.Source = (AcwTimecodeSource)Properties["Source"].Value;
                    }
                    if(TryGetPropertyBoolean("ControlsEnabled", out enabled))
                    {
                        ControlsEnabled = enabled;
                    }

                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
            }

          
        }

        #endregion
    }
}
