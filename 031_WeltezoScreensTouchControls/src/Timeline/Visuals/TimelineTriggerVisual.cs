/*
 * Draws a timeline trigger into a DrawingVisual sized by RenderBounds. Changing the bounds redraws
 * at once. The background and border brushes are picked from the model's highlight, selection and
 * active state through virtual properties that subclasses can override. The base drawing only dims
 * collapsed tracks, and subclasses such as the wait-for-go visual draw the shape in RenderTrigger.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls.Timeline.Visuals
{
    internal class TimelineTriggerVisual : DrawingVisual, IDisposable
    {
        #region Brush Withs

        /// <summary>
        /// Shared defaults; the fills use alpha 0x40 or 0x60 out of 0xFF, so they are translucent
        /// over the timeline.
        /// </summary>
        public static Brush DefaultBackgroundBrush = new SolidColorBrush(Color.FromArgb(0x40, 0x9a, 0x9a, 0x9a));
        public static Brush DefaultSelectedBrush = new SolidColorBrush(Color.FromArgb(0x40, 0xff, 0xff, 0xff));
        public static Brush DefaultHighlightBrush = new SolidColorBrush(Color.FromArgb(0x60, 0x9a, 0x9a, 0x9a));
        public static Brush DefaultActiveBrush = new SolidColorBrush(Color.FromArgb(0x40, 0xed, 0x1c, 0x24));
        public static Brush DefaultForegroundBrush = new SolidColorBrush(Colors.White);
        public static Brush DefaultDarkForegroundBrush = new SolidColorBrush(Colors.Black);
        public static Brush DefaultBorderBrush = Brushes.White;
        public static Brush DefaultSelectedBorderBrush = Brushes.White;
        public static Brush DefaultHighlightBorderBrush = Brushes.White;

        #endregion

        private Rect renderBounds;

        private TimelineTriggerGroupViewModel model;

        public Rect RenderBounds
        {
            get => renderBounds;
            set
            {
                if (renderBounds != value)
                {
                    renderBounds = value;
                    // Only a real change redraws; setting equal bounds does nothing.
                    Render();
                }
            }
        }

        public Size RenderSize
        {
            get => RenderBounds.Size;
            // A Rect built from a size starts at (0,0), so any offset in the current bounds is
            // reset.
            set => RenderBounds = new Rect(value);
        }

        public void Render()
        {
            Render(GetBrackgroundBrush(), GetForegroundBrush(), GetBorderBrush());
        }

        #region Background

        protected virtual Brush GetBrackgroundBrush()
        {
            // The order sets priority: highlighted beats selected, which beats active, so a
            // highlighted and selected trigger uses HighlightBrush.
            if (Model == null) return BackgroundBrush;

            if (Model.IsHighlighted) return HighlightBrush;
            if (Model.IsSelected) return SelectedBrush;
            if (Model.IsActive) return ActiveBrush;

            return BackgroundBrush;
        }

        protected virtual Brush BackgroundBrush => DefaultBackgroundBrush;

        protected virtual Brush SelectedBrush => DefaultSelectedBrush;

        protected virtual Brush HighlightBrush => DefaultHighlightBrush;

        protected virtual Brush ActiveBrush => DefaultActiveBrush;

        #endregion Background

        #region Foreground

        protected virtual Brush GetForegroundBrush()
        {
            // The foreground is always the dark brush, whatever the model state.
            return DarkForegroundBrush;
        }

        protected virtual Brush ForegroundBrush => DefaultForegroundBrush;

        protected virtual Brush DarkForegroundBrush => DefaultDarkForegroundBrush;

        #endregion Foreground

        #region Border

        protected virtual Brush GetBorderBrush()
        {
            // The active state does not change the border, unlike the background.
            if (Model == null) return BorderBrush;
            if (Model.IsHighlighted) return HighlightBorderBrush;
            if (Model.IsSelected) return SelectedBorderBrush;
            return BorderBrush;
        }

        protected virtual Brush BorderBrush => DefaultBorderBrush;

        protected virtual Brush SelectedBorderBrush => DefaultSelectedBorderBrush;

        protected virtual Brush HighlightBorderBrush => DefaultHighlightBorderBrush;

        #endregion Border

        private void Render(Brush backgroundBrush, Brush foregroundBrush, Brush borderBrush)
        {
            // A zero width or height skips drawing and keeps whatever was drawn before.
            if (RenderBounds.Width == 0 || RenderBounds.Height == 0) return;
            // RenderOpen replaces the visual's previous content, and disposing the context commits
            // the new drawing.
            using (DrawingContext dc = RenderOpen())
            {
                RenderTrigger(backgroundBrush, foregroundBrush, borderBrush, dc);
            }
        }

        protected virtual void RenderTrigger(Brush backgroundBrush, Brush foregroundBrush, Brush borderBrush, DrawingContext dc)
        {
            // Opacity pushed here is never popped in this method, so it dims everything a subclass
            // draws after calling the base method.
            if (Model?.ViewMode == TimelineTrackViewMode.Collapsed)
            {
                dc.PushOpacity(0.5);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Assigning a model does not redraw; Render or a bounds change is needed to show its
        /// state.
        /// </summary>
        public TimelineTriggerGroupViewModel Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    model = value;
                }
            }
        }
    }
}
