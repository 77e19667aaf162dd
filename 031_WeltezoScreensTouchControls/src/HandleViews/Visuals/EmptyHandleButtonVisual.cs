/*
 * Renders an unassigned handle slot with a transparent background, a grey outline and its own
 * selected and marquee brushes. It can also show the slot's one-based index in the bottom-right
 * corner.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class EmptyHandleButtonVisual : HandleButtonVisual
    {
        /// <summary>
        /// These two brushes are not assigned in this class and stay null until set elsewhere.
        /// </summary>
        public static Brush EmptyHandleSelectedBrush;
        public static Brush EmptyHandlePreviewInMarqueeBrush;
        public static Brush IndexBrush;
        public static Brush OutlineBrush;
        /// <summary>
        /// Creates the grey index and outline brushes once and freezes them so every instance can
        /// share them.
        /// </summary>
        static EmptyHandleButtonVisual()
        {
            IndexBrush = new SolidColorBrush(Color.FromArgb(255, 136, 136, 136));
            IndexBrush.Freeze();

            OutlineBrush = new SolidColorBrush(Color.FromArgb(255, 85, 85, 85));
            OutlineBrush.Freeze();
        }

        public EmptyHandleButtonVisual()
            : base()
        {
            // The index is shown unless DrawIndex is later set to false.
            DrawIndex = true;
        }

        protected override Brush BackgroundBrush
        {
            get { return Brushes.Transparent; }
        }

        protected override Brush SelectedBrush
        {
            get { return EmptyHandleSelectedBrush; }
        }

        protected override Brush PreviewInMarqueeBrush
        {
            get { return EmptyHandlePreviewInMarqueeBrush; }
        }

        protected override Brush BorderBrush
        {
            get { return OutlineBrush; }
        }

        public bool DrawIndex { get; set; }

        protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            if (!DrawIndex)
                return;

            // Rect is a value type, so this changes only the local copy, insetting 1 on the left
            // and right.
            bounds.Inflate(-1, 0);

            // Index is zero-based, so slot 0 shows "1".
            var formatText = FormatText((Info.Index+1).ToString(), IndexBrush, bounds.Size,
                                           TextAlignment.Right, NumberFontSize);

            // Right-aligned within the bounds width, with the text's bottom on the bottom edge.
            dc.DrawText(formatText, new Point(bounds.Left, bounds.Bottom - formatText.Height));
        }
    }
}
