/*
 * Acts as an on-screen wheel: drags and mouse-wheel turns on the template's Thumb become menu
 * inputs. A drag hides the cursor and saves its position. Each DragDelta takes the larger of the
 * horizontal and vertical movement since the previous event, and the cursor is moved back when it
 * reaches a screen edge and when the drag ends. ProcessWheelValueChanged receives that movement
 * with the elapsed ticks. It turns WheelOffset for the visual, raises a step event when the
 * running count reaches ±10, and always sends OnValueChanged. The tick and delta fields carry
 * their values from one event to the next.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.Acw;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("VirtualWheelControl")]
    public class VirtualWheelControl : HardwareItem
    {
        /// <summary>
        /// Kept within ±20 by the % in ProcessWheelValueChanged: 15 + 10 gives 25 % 20 = 5, and -15
        /// - 10 gives -5, since C# keeps the sign of the dividend.
        /// </summary>
        public static readonly DependencyProperty WheelOffsetProperty
                             = DependencyProperty.Register("WheelOffset", typeof(double), typeof(VirtualWheelControl), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Screen position of the cursor when the drag started; the cursor is moved back here at
        /// screen edges and when the drag completes.
        /// </summary>
        System.Drawing.Point mouseSave = new System.Drawing.Point(0, 0);

        /// <summary>
        /// Divisor for the "value" parameter of OnValueChanged: a 27-pixel step gives 27 / 540 =
        /// 0.05.
        /// </summary>
        float valueAdjust = 540;

        /// <summary>
        /// A divisor of 1, so rawValue equals the movement passed in.
        /// </summary>
        float rawValueAdjust = 1;

        /// <summary>
        /// DateTime ticks are 100 ns, so 1,500,000 ticks (0.15 s) gives a timeDelta of 1.0, and 15
        /// ms gives 0.1.
        /// </summary>
        double timeStampAdjust = 1.5 * 1000 * 1000;

        public double WheelOffset
        {
            get
            {
                return (double)GetValue(WheelOffsetProperty);
            }
            set
            {
                SetValue(WheelOffsetProperty, value);
            }
        }

        static VirtualWheelControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VirtualWheelControl), new FrameworkPropertyMetadata(typeof(VirtualWheelControl)));
        }

        public VirtualWheelControl()
            : base()
        {
            // Lets the template bind straight to this control's own properties, such as
            // WheelOffset.
            this.DataContext = this;
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                // If the template has no Thumb named wheelClickArea, no handlers are attached and
                // the control sends nothing; any exception here is logged and not rethrown.
                dragControl = this.GetTemplateChild("wheelClickArea") as Thumb;

                if (dragControl != null)
                {
                    dragControl.DragDelta += dragControl_DragDelta;
                    dragControl.DragCompleted += dragControl_DragCompleted;
                    dragControl.DragStarted += dragControl_DragStarted;
                    dragControl.MouseWheel += dragControl_MouseWheel;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        void dragControl_DragStarted(object sender, DragStartedEventArgs e)
        {
            System.Windows.Forms.Cursor.Hide();
            mouseSave = System.Windows.Forms.Cursor.Position;
        }

        /// <summary>
        /// previousTick is 0 until the first event, so the first timeDelta counts every tick since
        /// DateTime.MinValue; it also carries over between drags, so it spans any idle gap.
        /// </summary>
        private long currentTick = 0;
        private long previousTick = 0;
        private Thumb dragControl;

        /// <summary>
        /// The drag change is treated as a running total; these fields hold the last total per axis
        /// so each event sends only its increment.
        /// </summary>
        private Double currentVerticalDelta = 0;
        private Double previousVerticalDelta = 0;
        private Double currentHorizontalDelta = 0;
        private Double previousHorizontalDelta = 0;

        private int wheelMoveCount = 0;

        void dragControl_DragDelta(object sender, DragDeltaEventArgs e)
        {
            currentTick = DateTime.Now.Ticks;
            Int64 timeDelta = currentTick - previousTick;

            // Negated so that dragging up counts as positive: a VerticalChange of -10 then -25
            // gives 10 then 25, which are offsets of 10 and 15.
            currentVerticalDelta = -e.VerticalChange;
            Double verticalOffset = currentVerticalDelta - previousVerticalDelta;
            previousVerticalDelta = currentVerticalDelta;
            
            currentHorizontalDelta = e.HorizontalChange;
            Double horizontalOffset = currentHorizontalDelta - previousHorizontalDelta;
            previousHorizontalDelta = currentHorizontalDelta;

            Double offset = 0;

            // Only the dominant axis is used; on a tie, the vertical movement wins.
            if (Math.Abs(horizontalOffset) > Math.Abs(verticalOffset))
            {
                offset = horizontalOffset;
            }
            else
            {
                offset = verticalOffset;
            }

            ProcessWheelValueChanged((float)offset, timeDelta);

            previousTick = currentTick;

            // At the top or bottom of the working area the cursor jumps back to its start point,
            // and both baselines are cleared so the drag can carry on.
            if (System.Windows.Forms.Cursor.Position.Y <= System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top ||
                System.Windows.Forms.Cursor.Position.Y >= System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom)
            {
                System.Windows.Forms.Cursor.Position = mouseSave;
                currentVerticalDelta = 0;
                previousVerticalDelta = 0;
                currentHorizontalDelta = 0;
                previousHorizontalDelta = 0;
            }

            // A side edge clears only the horizontal baselines; the vertical ones keep running
            // unless the top or bottom was also reached.
            if (System.Windows.Forms.Cursor.Position.X <= System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left ||
                System.Windows.Forms.Cursor.Position.X >= System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right)
            {
                System.Windows.Forms.Cursor.Position = mouseSave;
                currentHorizontalDelta = 0;
                previousHorizontalDelta = 0;
            }
        }

        void dragControl_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            System.Windows.Forms.Cursor.Position = mouseSave;
            System.Windows.Forms.Cursor.Show();

            currentVerticalDelta = 0;
            previousVerticalDelta = 0;
            currentHorizontalDelta = 0;
            previousHorizontalDelta = 0;

            // Resetting the count drops any partial step, so the next drag starts from zero.
            wheelMoveCount = 0;
        }

        void dragControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the sign of Delta is used: each notification counts as a move of 10 or -10, and
            // a zero Delta sends nothing but still moves previousTick forward.
            currentTick = DateTime.Now.Ticks;
            Int64 timeDelta = currentTick - previousTick;
            if (e.Delta > 0)
            {
                ProcessWheelValueChanged(10, timeDelta);
            }
            else if (e.Delta < 0)
            {
                ProcessWheelValueChanged(-10, timeDelta);
            }
            previousTick = currentTick;
        }

        protected void ProcessWheelValueChanged(float value, double timeStamp)
        {
            var yHeight = 20;
            // WheelOffset takes the raw move before the step count does, so the visual turns even
            // when no step is sent.
            WheelOffset = (WheelOffset + value) % yHeight;

            // The cast drops fractions, so 0.9 adds nothing. At ±10 one step is sent and 10 is
            // taken off, so a single 25 sends one step and keeps 15. The direction follows the
            // count's sign.
            this.wheelMoveCount = this.wheelMoveCount + (int)value;
            if (this.wheelMoveCount >= 10 || this.wheelMoveCount <= -10)
            {
                // The sign, as ±1, is sent as the step's value, with 0.0 as oldValue.
                float direction = (this.wheelMoveCount < 0) ? -1 : 1;
                if (direction < 0)
                {
                    this.MenuManager.InjectInput(
                    MenuEventTypes.OnStepPrevious,
                    String.Format("{0}.{1}", this.Key, this.Index),
                    this.Group,
                    this.Index,
                    new ActionParameter("value", direction),
                    new ActionParameter("oldValue", 0.0));
                }
                else
                {
                    this.MenuManager.InjectInput(
                    MenuEventTypes.OnStepNext,
                    String.Format("{0}.{1}", this.Key, this.Index),
                    this.Group,
                    this.Index,
                    new ActionParameter("value", direction),
                    new ActionParameter("oldValue", 0.0));
                }
                // Only 10 is taken off per call, so at most one step is sent per call: a move of
                // 35 sends one step and keeps 25 for the next call.
                this.wheelMoveCount = ((this.wheelMoveCount < 0) ? (this.wheelMoveCount + 10) : (this.wheelMoveCount - 10));
            }

            // Sent on every call, whether or not a step was sent above.
            this.MenuManager.InjectInput(
                MenuEventTypes.OnValueChanged,
                String.Format("{0}.{1}", this.Key, this.Index),
                this.Group,
                this.Index,
                new ActionParameter("value", value / valueAdjust),
                new ActionParameter("rawValue", value / rawValueAdjust),
                new ActionParameter("timeDelta", timeStamp / timeStampAdjust));
        }
    }

    /// <summary>
    /// A Thumb that carries its own WheelOffset value, registered separately from the control's
    /// property of the same name.
    /// </summary>
    public class VirtualWheelThumb : Thumb
    {
        public static readonly DependencyProperty WheelOffsetProperty
                             = DependencyProperty.Register("WheelOffset", typeof(double), typeof(VirtualWheelThumb), new UIPropertyMetadata(0.0));
        public double WheelOffset
        {
            get
            {
                return (double)GetValue(WheelOffsetProperty);
            }
            set
            {
                SetValue(WheelOffsetProperty, value);
            }
        }
    }
}
