/*
 * Draws each fixture as outlined cell squares labelled with user numbers. A transform group set on
 * the visual itself first rotates the squares about (20, 20), then moves them into place.
 * UpdateViewModelData sets the rotation centre and UpdateTransforms sets the angle. RenderCore
 * draws every cell in the rotated frame and pushes InverseRotation around each label so the text
 * stays upright. Label text is built once per user number and reused.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    class FixtureOutlineVisual : FixtureVisual
    {
        /// <summary>
        /// Labels start 12.5 pixels down in the cell. Horizontal centring comes from
        /// TextAlignment.Center over the 39-pixel MaxTextWidth.
        /// </summary>
        protected static Point TextOrigin = new Point(0, 12.5);
        /// <summary>
        /// Entries are added on first use and never removed, and every cell sharing a number draws
        /// the same FormattedText instance.
        /// </summary>
        Dictionary<AcwUserNumber, FormattedText> userNumberTextCache = new Dictionary<AcwUserNumber, FormattedText>();

        public FixtureOutlineVisual()
        {
            Rotation = new RotateTransform();
            InverseRotation = new RotateTransform();

            // Order matters: cells are rotated in local space first and only then translated to
            // their placement.
            Transforms = new TransformGroup();
            Transforms.Children.Add(Rotation);
            Transforms.Children.Add(PlacementTranslation);
            this.Transform = Transforms;
        }

        public TransformGroup Transforms { get; set; }

        FormattedText FormatUserNumberText(AcwUserNumber userNumber)
        {
            FormattedText retVal;

            if (!userNumberTextCache.TryGetValue(userNumber, out retVal))
            {
                // The Background brush given here is replaced by SetForegroundBrush at draw time.
                retVal = new FormattedText(userNumber.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Tahoma"), 10, Background, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                retVal.Trimming = TextTrimming.None;
                retVal.TextAlignment = TextAlignment.Center;
                retVal.MaxTextWidth = 39;
                retVal.MaxTextHeight = 39;

                userNumberTextCache[userNumber] = retVal;
            }

            return retVal;
        }

        public RotateTransform Rotation { get; set; }

        public RotateTransform InverseRotation { get; set; }

        protected override void UpdateViewModelData()
        {
            base.UpdateViewModelData();


                if (ViewModel.Cells.Count > 0)
                {
                    // 20 is half the 40-pixel cell, so the pivot is the middle of the square at
                    // the local origin. With no cells the previous centre stays.
                    Rotation.CenterX = 20;
                    Rotation.CenterY = 20;

                    InverseRotation.CenterX = Rotation.CenterX;
                    InverseRotation.CenterY = Rotation.CenterY;
                }

        }

        internal override void UpdateTransforms()
        {
            base.UpdateTransforms();

            double angle = ViewModel.Angle.RadiansToDegrees();
            Rotation.Angle = angle;
            // The negated angle lets a label pushed with InverseRotation cancel the group's
            // rotation.
            InverseRotation.Angle = -angle;
        }

        protected override void RenderCore(Brush backgroundBrush, Pen outlinePen, Brush foregroundBrush, DrawingContext dc)
        {
            foreach (CellViewModel cell in ViewModel.Cells)
            {
                // Uses Location, not the rounded X and Y that CellBackgroundVisual uses. This
                // per-cell transform is popped at the end of each pass.
                TranslateTransform tt = new TranslateTransform { X = cell.Location.XPosition * LayoutBase.NativeCellEdgeLength, Y = cell.Location.YPosition * LayoutBase.NativeCellEdgeLength };
                tt.Freeze();
                dc.PushTransform(tt);

                Rect outerRect = new Rect(1, 1, 38, 38);

                // Neither flag gives backgroundBrush, and top only gives TopCellBackground. Bottom
                // only, or both flags, give BottomCellBackground.
                if (!cell.IsTopCell && !cell.IsBottomCell)
                {
                    dc.DrawRectangle(backgroundBrush, outlinePen, outerRect);
                }
                else if (cell.IsTopCell && !cell.IsBottomCell)
                {
                    dc.DrawRectangle(TopCellBackground, outlinePen, outerRect);
                }
                else
                {
                    dc.DrawRectangle(BottomCellBackground, outlinePen, outerRect);
                }

                FormattedText text = FormatUserNumberText(cell.UserNumber);
                if (text != null && foregroundBrush != null)
                {
                    // Changes the cached text itself, so the latest brush stays on it for later
                    // draws too.
                    text.SetForegroundBrush(foregroundBrush);
                    dc.PushTransform(InverseRotation);
                    dc.DrawText(text, TextOrigin);
                    dc.Pop();
                }

                dc.Pop();
            }
        }
    }
}
