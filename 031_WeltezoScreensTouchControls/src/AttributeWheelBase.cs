/*
 * Provides the shared input and reset behaviour of a touch attribute wheel. The three named click
 * areas of its template turn left clicks into IncreaseClick, AtClick and DecreaseClick callbacks,
 * and mouse wheel turns into WheelIncrement plus either WheelStepNext or WheelStepPrevious. The
 * callbacks are plain public delegate fields, each null-checked before use. ResetWheel moves onto
 * the control's dispatcher before calling the overridable OnResetWheel, which subclasses such as
 * AttributeWheel extend to clear their own state after AttributeName is cleared.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.Menus;
using Weltezo.General.ExceptionHandling;


namespace Weltezo.Screens.Touch.Controls
{
    public abstract class AttributeWheelBase : Control, IDisposable
    {
        #region Dependency Properties

        /// <summary>
        /// The name of the attribute with the value on the wheel, to the left.
        /// </summary> 
        public static readonly DependencyProperty AttributeNameProperty = DependencyProperty.Register("AttributeName",
                                                                 typeof(string),
                                                                 typeof(AttributeWheelBase),
                                                                 new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ShowArrowProperty = DependencyProperty.Register("ShowArrow",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheelBase),
                                                                 new PropertyMetadata(false));
        /// <summary>
        /// AttributeWheel passes this to GetCaption when it fetches a function caption, so a change
        /// only shows in captions fetched afterwards.
        /// </summary>
        public static readonly DependencyProperty WideProperty = DependencyProperty.Register("Wide",
                                                                 typeof(bool),
                                                                 typeof(AttributeWheelBase),
                                                                 new PropertyMetadata(false));

        public static readonly DependencyProperty ShowNudgeProperty = DependencyProperty.Register("ShowNudge",
                                                                                             typeof(bool),
                                                                                             typeof(AttributeWheelBase),
                                                                                             new UIPropertyMetadata(true));
        #endregion Dependency Properties

        #region Properties

        /// <summary>
        /// AttributeWheel returns its ItemTypeId constant here, the same value AttributeWheelView
        /// passes with its part-name prefix.
        /// </summary>
        public abstract string TypeId { get; }


        /// <summary>
        /// The name of the attribute with the value on the wheel.
        /// </summary>
        public string AttributeName
        {
            get { return (string)GetValue(AttributeNameProperty); }
            set { SetValue(AttributeNameProperty, value); }
        }
        public bool ShowArrow
        {
            get { return (bool)GetValue(ShowArrowProperty); }
            set { SetValue(ShowArrowProperty, value); }
        }
        /// <summary>
        /// If true, the wheel will show attribute captions that are wider.
        /// </summary>
        public bool Wide
        {
            get { return (bool)GetValue(WideProperty); }
            set { SetValue(WideProperty, value); }
        }
        /// <summary>
        /// If true, the value display will flash when the wheel is scrolled and the values can be nudged.
        /// </summary>
        public bool ShowNudge
        {
            get { return (bool)GetValue(ShowNudgeProperty); }
            set { SetValue(ShowNudgeProperty, value); }
        }

        #endregion

        /// <summary>
        /// The dispatcher is registered only when the active exception manager is a
        /// WindowsExceptionManager; any other manager is left untouched.
        /// </summary>
        public AttributeWheelBase()
        {
            if (ExceptionManager.Manager is WindowsExceptionManager)
            {
                ((WindowsExceptionManager)ExceptionManager.Manager).Register(Dispatcher);
            }
        }
        #region Delegates
        public delegate void WheelClickHandler(AttributeWheelBase sender);
        public delegate void WheelMoveHandler(AttributeWheelBase sender, float deltaValue, double timeStamp);
        #endregion Delegates

        #region Routed Commands
        /// <summary>
        /// These are fields rather than events, so assigning one replaces any earlier handler, and
        /// an unassigned one is skipped when its input arrives.
        /// </summary>
        public WheelClickHandler IncreaseClick;
        public WheelClickHandler AtClick;
        public WheelClickHandler DecreaseClick;
        public WheelMoveHandler WheelIncrement;
        public WheelMoveHandler WheelStepNext;
        public WheelMoveHandler WheelStepPrevious;
        #endregion Routed Commands
        /// <summary>
        /// Runs the reset at once on the dispatcher thread. From any other thread it queues the
        /// reset at Background priority, so dependency properties are only set on the owning thread
        /// and the reset happens after the caller returns.
        /// </summary>
        protected virtual void ResetWheel()
        {
            if (Dispatcher.CheckAccess())
            {
                OnResetWheel();
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (VoidHandler)OnResetWheel);
            }
        }

        /// <summary>
        /// AttributeWheel calls this base first, then clears its level, function list, selected
        /// function and programmer flags.
        /// </summary>
        protected virtual void OnResetWheel()
        {
            AttributeName = string.Empty;
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                // Template parts are optional: a part that is missing or is not a Border is
                // skipped, and that action then gets no input.
                Border increaseClickArea = GetTemplateChild("increaseClickArea") as Border;
                if (increaseClickArea != null)
                {
                    increaseClickArea.MouseLeftButtonDown +=
                        new MouseButtonEventHandler(increaseClickArea_MouseLeftButtonDown);
                    increaseClickArea.MouseWheel += ProcessMouseWheel;
                }

                Border atClickArea = GetTemplateChild("atClickArea") as Border;
                if (atClickArea != null)
                {
                    atClickArea.MouseLeftButtonDown +=
                        new MouseButtonEventHandler(atClickArea_MouseLeftButtonDown);
                    atClickArea.MouseWheel += ProcessMouseWheel;
                }

                Border decreaseClickArea = GetTemplateChild("decreaseClickArea") as Border;
                if (decreaseClickArea != null)
                {
                    decreaseClickArea.MouseLeftButtonDown +=
                        new MouseButtonEventHandler(decreaseClickArea_MouseLeftButtonDown);
                    decreaseClickArea.MouseWheel += ProcessMouseWheel;
                }
            }
            catch (Exception ex)
            {
                // Wiring errors are logged at Error level and not rethrown, so a faulty template
                // leaves the control partly wired.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void increaseClickArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(IncreaseClick!=null)
                IncreaseClick(this);
        }

        private void atClickArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AtClick != null)
                AtClick(this);       
        }

        private void decreaseClickArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DecreaseClick != null)
                DecreaseClick(this);
        }
        private int lastTimeStamp;  //last mouse wheel event timestamp
        private const double timeStampAdjust = 1000.0; // divide by 1000 for seconds

        private void ProcessMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // MouseWheelEventArgs.Timestamp is in milliseconds, so events at 5000 and 5250 give
            // 250 / 1000 = 0.25 seconds. On the first event lastTimeStamp is still 0, so the delta
            // is the whole timestamp in seconds.
            double timeStampDelta = (e.Timestamp - lastTimeStamp) / timeStampAdjust;
            // Only the direction is passed here: a Delta of 120 and a Delta of 360 both become +1.
            if (WheelIncrement != null)
                WheelIncrement(this, e.Delta > 0 ? 1 : -1, timeStampDelta);
            // The step callbacks get the raw Delta instead, e.g. 120 for one standard notch
            // forward or -120 back.
            if (e.Delta > 0)
            {
                if (WheelStepNext != null)
                    WheelStepNext(this, e.Delta, timeStampDelta);
            }
            else
            {
                if (WheelStepPrevious != null)
                    WheelStepPrevious(this, e.Delta, timeStampDelta);
            }

            // Stored only after the callbacks run, so each handler sees the gap since the previous
            // wheel event rather than zero.
            lastTimeStamp = e.Timestamp;
        }

        /// <summary>
        /// Empty here; AttributeWheel overrides it to drop its attribute and function subscriptions
        /// after calling this.
        /// </summary>
        public virtual void Dispose()
        {
        }

    }
}
