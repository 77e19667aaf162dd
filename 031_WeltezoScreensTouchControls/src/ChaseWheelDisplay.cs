
/*
 * Shows a connected chase's speed and cross-fade as text on a wheel display built on
 * SteppedPlaybackWheelDisplay. Whenever the base refreshes through UpdateAll, both strings are
 * rebuilt from the ChaseController. If the refresh is off the UI thread, the work first moves onto
 * it. The results go into XFade and Speed, whose setters raise change notifications for bindings.
 */
namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Chase wheel display.
    /// </summary>
    [Weltezo.Screens.Layout.LayoutControl("ChaseWheelDisplay")]
    public class ChaseWheelDisplay : SteppedPlaybackWheelDisplay
    {
        /// <summary>
        /// Text shown for the cross fade; it stays empty until an update finds a chase controller.
        /// </summary>
        string xFade = string.Empty;

        string speed = string.Empty;

        Weltezo.Titan.Controllers.TempoUnitsSettings speedUnits = Weltezo.Titan.Controllers.TempoUnitsSettings.BPM;

        static ChaseWheelDisplay()
        {
            // Makes WPF look up the default style keyed by this type rather than the one for the
            // base class.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ChaseWheelDisplay), new System.Windows.FrameworkPropertyMetadata(typeof(ChaseWheelDisplay)));
        }

        public ChaseWheelDisplay()
            : base()
        {
            Title = "Connected Chase";
        }

        /// <summary>
        /// Gets or sets the x fade.
        /// </summary>
        /// <value>The x fade.</value>
        public string XFade
        {
            get { return xFade; }
            set
            {
                // Notifies only on a real change, so repeated updates with the same text raise no
                // events.
                if (xFade != value)
                {
                    xFade = value;
                    NotifyPropertyChanged("XFade");
                }
            }
        }

        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        /// <value>The speed.</value>
        public string Speed
        {
            get { return speed; }
            set
            {
                if (speed != value)
                {
                    speed = value;
                    NotifyPropertyChanged("Speed");
                }
            }
        }

        /// <summary>
        /// Gets or sets the speed units.
        /// </summary>
        /// <value>The speed units.</value>
        public Weltezo.Titan.Controllers.TempoUnitsSettings SpeedUnits
        {
            get { return speedUnits; }
            set
            {
                if (speedUnits != value)
                {
                    speedUnits = value;
                    NotifyPropertyChanged("SpeedUnits");
                }
            }
        }

        /// <summary>
        /// Gets the chase controller.
        /// </summary>
        /// <value>The chase controller.</value>
        public Weltezo.Titan.Controllers.ChaseController ChaseController
        {
            // Null when the base Controller is not a ChaseController, in which case the update
            // leaves both strings as they were.
            get { return Controller as Weltezo.Titan.Controllers.ChaseController; }
        }

        /// <summary>
        /// Updates all.
        /// </summary>
        protected override void UpdateAll()
        {
            base.UpdateAll();
            // The base refresh runs first, and the chase text is then rebuilt on every refresh.
            UpdateSpeedAndFadeProperties();
        }

        /// <summary>
        /// Updates the speed and fade properties.
        /// </summary>
        void UpdateSpeedAndFadeProperties()
        {
            // Off the UI thread, the method re-queues itself on the dispatcher and returns, so the
            // formatting work always runs on the dispatcher thread.
            if (Dispatcher.CheckAccess())
            {
                if (ChaseController != null)
                {
                    // Wide layouts keep label and value on one line, as in "Speed: " followed by
                    // the value; narrow layouts put the value on a second line.
                    var seperator = Wide ? ": " : "\n";
                    // The controller's own unit decides which stored speed is formatted; any unit
                    // other than BPM or Seconds throws.
                    switch (ChaseController.SpeedUnits)
                    {
                        case Weltezo.Titan.Controllers.TempoUnitsSettings.BPM:
                            Speed = "Speed" + seperator + Weltezo.Titan.Controllers.Info.ChaseStateInfo.FormatChaseSpeed(ChaseController.ConnectedChaseBpmSpeed, ChaseController.SpeedUnits, true);
                            break;

                        case Weltezo.Titan.Controllers.TempoUnitsSettings.Seconds:
                            Speed = "Speed" + seperator + Weltezo.Titan.Controllers.Info.ChaseStateInfo.FormatChaseSpeed(ChaseController.ConnectedChaseSpeedSeconds, ChaseController.SpeedUnits, true);
                            break;

                        default:
                            throw new Weltezo.Titan.Controllers.ObvolinExpertPanelException("Unknown chase speed unit");
                    }

                    // N0 formats with no decimal places, so the fade shows as a whole-number
                    // percentage such as "Cross Fade: 50%".
                    XFade = "Cross Fade" + seperator + ChaseController.ConnectedChaseXFadeDisplay.ToString("N0") + "%";
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Weltezo.Menus.VoidHandler(UpdateSpeedAndFadeProperties));
            }
        }
    }
}
