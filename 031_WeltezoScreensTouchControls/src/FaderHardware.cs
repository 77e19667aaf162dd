/*
 * Turns vertical mouse drags on a touch fader into a Level from 0 to 255, reports user moves to
 * the menu system, and follows a "MotorFaderLevel" property pushed from elsewhere. Level is a
 * read-only view of a dependency property whose change callback scales both values to 0 to 1 and
 * calls ProcessLevelChanged. SetLevel holds levelChangeReason for the length of the SetValue call,
 * so the callback can tell drags from system updates. Only user changes inject OnFaderChange input
 * and write MotorFaderLevel back, tagged with this control's credentials so the echo is ignored.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using System.Windows;
using Weltezo.Screens.Layout;
using Weltezo.Menus.Triggers;
using System.Windows.Input;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Menus.Property;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("FaderHardware")]
    public class FaderHardware : HardwareItem
    {
        /// <summary>
        /// None is the state outside SetLevel; System and User hold only while SetLevel runs.
        /// </summary>
        protected enum ChangeLevelReason
        {
            None,
            System,
            User
        }

        protected ChangeLevelReason levelChangeReason = ChangeLevelReason.None;
        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register("Level",
                                        typeof(int),
                                        typeof(FaderHardware),
                                        new UIPropertyMetadata(0, Level_Changed));

        static FaderHardware()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FaderHardware), new FrameworkPropertyMetadata(typeof(FaderHardware)));
        }

        public FaderHardware()
        {
            // Makes template bindings resolve against the control's own properties.
            this.DataContext = this;
        }

        /// <summary>
        /// OnPropertyChanged compares authors against this instance to recognise the control's own
        /// writes.
        /// </summary>
        private MenuPropertyAuthorCredentials levelUpdateCredentials = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.External);

        private void RegisterInterfaces()
        {

        }

        public int Level
        {
            get
            {
                return (int)GetValue(LevelProperty);
            }
        }

        protected void SetLevel(ChangeLevelReason reason, int value)
        {
            // The finally block resets the reason even if SetValue or the change callback throws.
            // The value is clamped first: 250 plus 10 becomes 255 and -3 becomes 0. If the clamped
            // value equals the current one, WPF raises no change callback, so nothing is injected.
            try
            {
                this.levelChangeReason = reason;
                value = Math.Min(255, Math.Max(0, value));
                SetValue(LevelProperty, value);
            }
            finally
            {
                this.levelChangeReason = ChangeLevelReason.None;
            }
        }

        /// <summary>
        /// Called when <see cref="Level"/> has changed in a <see cref="DependencyObject"/> that raised this event
        /// </summary>
        /// <param name="sender">Sender raising the event</param>
        /// <param name="args">Event Arguments</param>
        private static void Level_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Both levels are scaled to 0 to 1, e.g. 51 becomes 0.2.
            var oldValue = (int)args.OldValue;
            var newValue = (int)args.NewValue;
            ((FaderHardware)sender).ProcessLevelChanged(newValue / 255.0F, oldValue / 255.0F);
        }

        protected void ProcessLevelChanged(float value, float oldValue)
        {
            if (this.levelChangeReason == ChangeLevelReason.User)
            {
                // The event name includes the key, e.g. Key "A" gives "FaderMove.Fader.A", and the
                // old and new fractions go along as parameters.
                MenuManager.BeginInjectInput(MenuEventTypes.OnFaderChange, "FaderMove.Fader." + Key, Group, Index,
                    new ActionParameter("value", value),
                    new ActionParameter("oldValue", oldValue),
                    new ActionParameter("level", LevelAdjust.LevelMatch(oldValue, value))
                    );

                ActionParameter actionParameter;
                if(Properties.TryGetValue("MotorFaderLevel", out actionParameter))
                {
                    // The fraction is turned back into a 0 to 255 integer and written with this
                    // control's credentials, so the resulting property change is not applied back
                    // as a system move.
                    actionParameter.SetValue((int)(value *255), levelUpdateCredentials, false);
                }
                
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Drags count only while the left button is down and capture was obtained on press.
            if (e.LeftButton == MouseButtonState.Pressed && captured)
            {
                Point p = e.GetPosition(this);
                // Screen Y grows downward, so dragging up gives a positive delta and raises the
                // level.
                double delta = oldY - p.Y; 

                double height = this.CalculateHeightOfRange(delta < 0);
                // For example, with a height of 200 a 10 pixel move gives 12.75, rounded away from
                // zero to 13, so any non-zero move changes the level by at least one step.
                double percentageMove = delta / height * 255;

                int moveBy = percentageMove > 0 ? (int)Math.Ceiling(percentageMove) : (int)Math.Floor(percentageMove);

                SetLevel(ChangeLevelReason.User, Level + moveBy);
                oldY = p.Y;
            }
        }

        /// <summary>
        /// Returns the pixel span that maps to full 0 to 255 travel: normally the control height
        /// less 12, but when the pointer is closer than that to the window edge it is moving
        /// toward, that distance less 5 (at least 1) is used. For example, with a base of 300 and
        /// the pointer 100 pixels above the bottom while dragging down, the span is 95.
        /// </summary>
        private double CalculateHeightOfRange(bool lowerBound)
        {
            //screen layout control adds 12 pixes to the height to account for shadows or focus
            //we can't tell actual element height because of elastic layout
            //so we'll just deal with what we're given and subtract it
            double baseHeight = this.ActualHeight - 12;

            var window = Window.GetWindow(this);
            double actualHeight;
            if (lowerBound)
            {
                // When dragging down, the distance left is measured to the bottom of the window.
                actualHeight = window.ActualHeight - Mouse.GetPosition(window).Y; //gives negative percentage
            }
            else
            {
                actualHeight = Mouse.GetPosition(window).Y;
            }

            if (actualHeight < baseHeight)
            {
                //mouse is off the screen so lets add some.
                if (actualHeight > 5.0)
                {
                    return actualHeight - 5.0;
                }
                else
                {
                    // The floor of 1 keeps the divisor in OnMouseMove positive.
                    return 1;
                }

            }

            return baseHeight;
        }

        double oldY;
        bool captured = false;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            oldY = p.Y;

            // Records whether capture succeeded; moves are ignored if it did not.
            this.captured = CaptureMouse();
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            captured = false;
        }

        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            // Calls from other threads are queued so this same method runs again on the UI thread.
            if (Dispatcher.CheckAccess())
            {
                base.OnPropertyChanged(e);
                // Writes made by this control are skipped by comparing authors; a null new value
                // sets 0, and the System reason keeps the change from being injected again.
                if (e.PropertyId == "MotorFaderLevel" && e.Author != levelUpdateCredentials)
                {
                    SetLevel(ChangeLevelReason.System, (int?)e.NewValue ?? 0);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new OnPropertyChangedHandler(OnPropertyChanged), e);
            }
        }
    }
}
