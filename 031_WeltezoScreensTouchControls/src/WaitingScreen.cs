/*
 * Waiting screen layout control that exposes LogoId, TimeoutMessage and TimeoutExpired for its
 * style to bind to. OnPropertiesChanged copies the logo id and timeout message from the layout
 * properties. The first non-empty message starts a 45-second WinForms timer. When the timer ticks,
 * it stops itself and sets TimeoutExpired to true so the template can react.
 */
using System;
using System.Windows;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using System.Windows.Forms;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("WaitingScreen")]
    public class WaitingScreen : SkinableScreenControl
    {
        static WaitingScreen()
        {
            // Makes the theme style keyed to this type the default look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WaitingScreen),
                new FrameworkPropertyMetadata(typeof(WaitingScreen)));
        }

        public static readonly System.Windows.DependencyProperty TimeoutMessageProperty =
            System.Windows.DependencyProperty.Register("TimeoutMessage", typeof(string), typeof(WaitingScreen), new UIPropertyMetadata(string.Empty, OnTimeoutMessageChanged));

        public static readonly System.Windows.DependencyProperty TimeoutExpiredProperty =
            System.Windows.DependencyProperty.Register("TimeoutExpired", typeof(bool), typeof(WaitingScreen), new UIPropertyMetadata(false));


        /// <summary>
        /// Defaults to "None" until the layout supplies a logo.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LogoIdProperty =
            System.Windows.DependencyProperty.Register("LogoId", typeof(string), typeof(WaitingScreen), new UIPropertyMetadata("None"));

        /// <summary>
        /// A System.Windows.Forms timer, created at most once and never reset; later message
        /// changes do not restart the countdown, and TimeoutExpired is never set back to false
        /// here.
        /// </summary>
        private Timer timer;

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopped first so that it fires only once.
            this.timer.Stop();
            this.TimeoutExpired = true;
        }

        public string TimeoutMessage
        {
            get => this.GetValue(TimeoutMessageProperty) as string;
            set { base.SetValue(TimeoutMessageProperty, value); }
        }

        private static void OnTimeoutMessageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as WaitingScreen)?.OnTimeoutMessageChanged(e);
        }

        private void OnTimeoutMessageChanged(DependencyPropertyChangedEventArgs e)
        {
            //
            // if we have a non null string, start a timer
            //
            if (!string.IsNullOrEmpty(e.NewValue as String) && this.timer == null)
            {
                // Expiry is 45 seconds
                this.timer = new Timer { Interval = 45000 };
                this.timer.Tick += timer_Tick;
                this.timer.Start();
            }
        }

        public bool TimeoutExpired
        {
            get => (bool)this.GetValue(TimeoutExpiredProperty);
            set => this.SetValue(TimeoutExpiredProperty, value);
        }

        public string LogoId
        {
            get => (string)this.GetValue(LogoIdProperty);

            set => this.SetValue(LogoIdProperty, value);
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                if (Properties.ContainsKey("LogoId"))
                {
                    // The value is cast directly, so it must be a string.
                    this.LogoId = (string)this.Properties["LogoId"].Value;
                }

                // Some screens can make more of a fuss if stuff takes too long.
                if (this.TryGetPropertyString("TimeoutMessage", out string message ))
                {
                    // Setting a new value runs OnTimeoutMessageChanged, which starts the countdown
                    // if it has not started yet.
                    this.TimeoutMessage = message;
                }
            }
        }

    }
}
