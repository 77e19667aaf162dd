/*
 * Shows console status values in a templated WPF control: show name, UPS state and time remaining,
 * session status, console name and network icon. Each value is a dependency property, and a style
 * applies through the default style key set in the static constructor. Values arrive through
 * OnPropertyChanged as a property id plus a new value. On the UI thread the id picks the property
 * to set. From any other thread the same arguments are queued to the Dispatcher, so the properties
 * are only written on the thread that owns the control. Errors while handling a change are logged
 * and not rethrown.
 */
#region Using Directives

using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers.Console.Ups;
using Weltezo.Shell;
using System;
using System.Windows;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;

#endregion

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Root level control indicators
    /// </summary>
    [LayoutControl("ConsoleStatus")]
    [MenuProvider("ConsoleStatus")]
    public class ConsoleStatus : SkinableScreenControl
    {
        public static readonly DependencyProperty ShowNameProperty;
        public static readonly DependencyProperty UpsStatusProperty;
        public static readonly DependencyProperty SessionStatusProperty;
        public static readonly DependencyProperty ConsoleNameProperty;
        public static readonly DependencyProperty NetworkIconProperty;
        public static readonly DependencyProperty UpsTimeRemainingProperty;

        static ConsoleStatus()
        {
            // Every default registered here is also the fallback OnPropertyChanged uses when a new
            // value is null or of the wrong type.
            ShowNameProperty = DependencyProperty.Register("ShowName", typeof(string), typeof(ConsoleStatus), new UIPropertyMetadata(string.Empty));
            UpsStatusProperty = DependencyProperty.Register("UpsStatus", typeof(UpsState), typeof(ConsoleStatus), new UIPropertyMetadata(UpsState.Disconnected));
            SessionStatusProperty = DependencyProperty.Register("SessionStatus", typeof(string), typeof(ConsoleStatus), new UIPropertyMetadata(string.Empty));
            ConsoleNameProperty = DependencyProperty.Register("ConsoleName", typeof(string), typeof(ConsoleStatus), new UIPropertyMetadata(string.Empty));
            NetworkIconProperty = DependencyProperty.Register("NetworkIcon", typeof(NetworkIcons), typeof(ConsoleStatus), new UIPropertyMetadata(NetworkIcons.NoIpAddress));
            UpsTimeRemainingProperty = DependencyProperty.Register("UpsTimeRemaining", typeof(TimeSpan), typeof(ConsoleStatus), new UIPropertyMetadata(TimeSpan.MaxValue));
            // Points the default style key at this type, so WPF looks up a theme style keyed by
            // ConsoleStatus rather than the base control's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConsoleStatus), new FrameworkPropertyMetadata(typeof(ConsoleStatus)));
        }

        public string ShowName
        {
            get { return (string)GetValue(ShowNameProperty); }
            set { SetValue(ShowNameProperty, value); }
        }

        public UpsState UpsStatus
        {
            get { return (UpsState)GetValue(UpsStatusProperty); }
            set { SetValue(UpsStatusProperty, value); }
        }

        public string SessionStatus
        {
            get { return (string)GetValue(SessionStatusProperty); }
            set { SetValue(SessionStatusProperty, value); }
        }

        public string ConsoleName
        {
            get { return (string)GetValue(ConsoleNameProperty); }
            set { SetValue(ConsoleNameProperty, value); }
        }

        public NetworkIcons NetworkIcon
        {
            get { return (NetworkIcons)GetValue(NetworkIconProperty); }
            set { SetValue(NetworkIconProperty, value); }
        }

        public TimeSpan UpsTimeRemaining
        {
            get { return (TimeSpan)GetValue(UpsTimeRemainingProperty); }
            set { SetValue(UpsTimeRemainingProperty, value); }
        }

        /// <summary>
        /// Custom handling for controlling propertychange using dispatcher
        /// </summary>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            try
            {
                // Switch to dispatching if we are not allowed to directly change
                if (Dispatcher.CheckAccess())
                {
                    // An id that matches no case is ignored without error.
                    switch (e.PropertyId)
                    {
                        case "ShowName":
                            // A null or non-string value becomes an empty string, never null.
                            ShowName = e.NewValue as string ?? string.Empty;
                            break;

                        case "NetworkIcon":
                            // The is-test works on the boxed value, so null or a boxed integer
                            // resets the icon to NoIpAddress rather than converting it.
                            NetworkIcon = e.NewValue is NetworkIcons ? (NetworkIcons)e.NewValue : NetworkIcons.NoIpAddress;
                            break;

                        case "SessionStatus":
                            SessionStatus = e.NewValue as string ?? string.Empty;
                            break;

                        case "UpsStatus":
                            UpsStatus = e.NewValue is UpsState ? (UpsState)e.NewValue : UpsState.Disconnected;
                            break;
						 
                        case "ConsoleName":
                            ConsoleName = e.NewValue as string ?? string.Empty;
                            break;

                        case "UpsTimeRemaining":
                            // A value that is not a TimeSpan resets to TimeSpan.MaxValue, the
                            // registered default.
                            UpsTimeRemaining = e.NewValue is TimeSpan ? (TimeSpan)e.NewValue : TimeSpan.MaxValue;
                            break;
                    }
                }
                else
                {
                    // Queues the same event arguments to re-enter this method asynchronously on
                    // the UI thread, where CheckAccess is true. A failure in that later call is
                    // logged by its own try block.
                    Dispatcher.BeginInvoke(new OnPropertyChangedHandler(OnPropertyChanged), new object[] { e });
                }
            }
            catch (Exception ex)
            {
                // Logs at Error severity and swallows the exception, so the sender of the change
                // never sees it.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public ConsoleStatus()
        {

        }
    }
}
