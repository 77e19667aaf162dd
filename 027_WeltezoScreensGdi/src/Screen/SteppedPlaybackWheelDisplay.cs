/*
 * Draws the connected-playback panel: a title bar, a line naming the connected playback and its
 * cue count, a progress line with a fill bar for the current cue, a list of cue rows around the
 * live step, and two wheel boxes at the bottom. All text comes from the SteppedPlaybackController
 * assigned to Controller, whose ConnectedPlaybackChanged and ParameterChanged events only trigger
 * a repaint. Draw calls CalculateWheelRectangles first, because the cue list stops where wheel A
 * begins. It then uses CalculateStartIndex, DrawStep and DrawWheels, which are virtual along with
 * the wheel texts and ChaseStepInfo, so a subclass can change layout and content.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Weltezo.Screens.Framework;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using System.Drawing;
using Weltezo.Titan.Controllers;
using System.Drawing.Drawing2D;
using Weltezo.Acw.Titan;
using System.ComponentModel;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Screens.Gdi.Screen
{
    public class SteppedPlaybackWheelDisplay : ScreenControl
    {
        private IContainer components;

        // Title
        private string title = "Connected Playback";

        public SteppedPlaybackWheelDisplay()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Returns empty with no controller, and "No playback connected" when there is no handle or
        /// its info or cue list is missing. Otherwise it returns the playback description followed
        /// by the cue count, such as ", 12 cues".
        /// </summary>
        private string InfoText
        {
            get
            {
                if (Controller == null)
                    return "";

                SteppedPlaybackHandle connectedPlayback = Controller.ConnectedPlaybackHandle;


                if (connectedPlayback == null)
                    return "No playback connected";
            
                SteppedPlaybackStateInfo info = connectedPlayback.Info;

                if (info == null || info.Cues == null)
                    return "No playback connected";


                return connectedPlayback.Description + ", " +  info.Cues.Count.ToString() + " cues";
            }
        }

        /// <summary>
        /// Both wheel texts are empty here, so the base class draws empty wheel boxes unless a
        /// subclass overrides them.
        /// </summary>
        protected virtual string WheelAText
        {
            get { return ""; }
        }

        protected virtual string WheelBText
        {
            get { return ""; }
        }

        /// <summary>
        /// Progress is a fraction shown as a whole percentage, so CueProgress 0.456 gives "Fade
        /// 46%" while running. Any state other than the three listed, or no controller, gives an
        /// empty string.
        /// </summary>
        private string ProgressText
        {
            get
            {
                if (Controller != null)
                    switch (Controller.ConnectedPlaybackState)
                    {
                        case LivePlaybackStates.Stopped:
                           return "Stopped";

                        case LivePlaybackStates.Paused:
                           return String.Format("Paused {0:0}%", Controller.CueProgress * 100f);

                        case LivePlaybackStates.Running:
                            return String.Format("Fade {0:0}%", Controller.CueProgress * 100f);
                    }

                return "";
            }
        }

        /// <summary>
        /// Width fraction of the progress bar: 0 when stopped or without a controller, so the bar
        /// vanishes, and otherwise the controller's cue progress.
        /// </summary>
        public float StepProgress
        {
            get
            {
                if (Controller == null || Controller.ConnectedPlaybackState == LivePlaybackStates.Stopped)
                    return 0;
               
                return Controller.CueProgress;
            }
        }

        /// <summary>
        /// Maps a row index to the cue at that position in ascending cue-number order. An index
        /// outside the map returns empty, including the -1 that CalculateStartIndex can produce.
        /// </summary>
        protected virtual string ChaseStepInfo(int index)
        {
            if (Controller != null)
            {
                SteppedPlaybackStateInfo info = Controller.ConnectedPlaybackInfo;

                if (info != null && info.CueNumberMap != null
                    && index >= 0 && index < info.CueNumberMap.Count)
                {
                    // The cue numbers are copied and sorted on each call rather than taken in
                    // dictionary order; keys 2, 1 and 1.5 become 1, 1.5, 2, and index 1 picks cue
                    // 1.5.
                    List<float> keys = new List<float>(info.CueNumberMap.Keys);
                    keys.Sort();

                    PlaybackCueInformation cue = info.CueNumberMap[keys[index]];
                    // A cue without a name is labelled "Cue" plus its number.
                    string name = String.IsNullOrEmpty(cue.Name) ? String.Format("Cue {0}", cue.CueNumber) : cue.Name;

                    // The fade time, rounded to whole seconds, is appended only when the cue's
                    // fade is a plain value.
                    if (cue.Fade.Value.TimeType != AcwTimeUsage.Value)
                        return String.Format("{0} {1}", cue.CueNumber, name);

                    return String.Format("{0} {1} {2:0}s", cue.CueNumber, name, cue.Fade.Value);
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Reassigning the same controller changes nothing. Otherwise both event handlers move from
        /// the old controller to the new one, so only the current controller triggers repaints.
        /// </summary>
        public SteppedPlaybackController Controller
        {
            get
            {
                return controller;
            }

            set
            {
                if (controller != value)
                {
                    if (controller != null)
                    {
                        controller.ConnectedPlaybackChanged -= playback_ConnectedChaseChanged;
                        controller.ParameterChanged -= playback_ParameterChanged;
                    }

                    controller = value;

                    if (controller != null)
                    {
                        controller.ConnectedPlaybackChanged += playback_ConnectedChaseChanged;
                        controller.ParameterChanged += playback_ParameterChanged;
                    }
                }
            }
        }

        void playback_ParameterChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        void playback_ConnectedChaseChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private SteppedPlaybackController controller;

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        protected override void OnPrint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        // Spacing
        private int itemLines = 2;

        public int ItemLines
        {
            get { return itemLines; }
            set { itemLines = value; }
        }

        private Rectangle ItemArea
        {
            get { return new Rectangle(0, 0, (Width - 2) / 2, Font.Height * ItemLines); }
        }

        public virtual void Draw(Graphics g)
        {
            SetGraphicsProperties(g);

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            Rectangle itemArea = ItemArea;

            Rectangle wheelA;
            Rectangle wheelB;
            CalculateWheelRectangles(out wheelA, out wheelB);

            

            Rectangle title = new Rectangle(0, 0, Width, Font.Height);
            Rectangle connectedInfo = new Rectangle(0, title.Height, Width, Font.Height);
            Rectangle progressInfo = new Rectangle(0, connectedInfo.Bottom, Width, Font.Height);

            // Cue rows start below the progress line, one text line each. The row is one pixel
            // narrower than the control, so the highlight that DrawStep widens by a pixel spans
            // the full width.
            Rectangle stepInfo = new Rectangle(0, progressInfo.Bottom, Width - 1, Font.Height);

            // Background etc.
            g.FillRectangle(Brushes.Black, title);

            g.DrawString(Title, Font, Brushes.White, (RectangleF)title);
            g.DrawString(InfoText, Font, Brushes.Black, (RectangleF)connectedInfo, sf);

            // The bar's width follows the step progress; for example, at 0.5 on a 94-pixel line it
            // is 47 pixels.
            Rectangle progressArea = new Rectangle(0, progressInfo.Y, (int)(progressInfo.Width * StepProgress), progressInfo.Height);
            g.DrawString(ProgressText, Font, Brushes.Black, (RectangleF)progressInfo, sf);

            // The bar is moved down one pixel and then shrunk by two pixels at top and bottom,
            // leaving a strip four pixels shorter than the text line that starts three pixels
            // below it.
            progressArea.Offset(0, 1);
            progressArea.Inflate(0, -2);
            g.FillRectangle(Brushes.Black, progressArea);

            // The progress text is drawn twice: black across the whole line, then white clipped to
            // the bar, so letters appear inverted wherever the bar covers them. The previous clip
            // is restored so later drawing is not cut to the bar.
            Region oldClip = g.Clip;
            g.Clip = new Region(progressArea);
            g.DrawString(ProgressText, Font, Brushes.White, (RectangleF)progressInfo, sf);
            g.Clip = oldClip;

            if (Controller != null) 
            {
                // Calculate the number of rows available for chases
                int availableRows = (int)Math.Floor((wheelA.Top - stepInfo.Top) / (double)stepInfo.Height);

                // Calculate the offset to use
                int drawIndex = CalculateStartIndex(availableRows);

                // availableRows counts whole text lines between the first cue row and wheel A. For
                // example, Height 74, Font.Height 10 and two ItemLines put wheel A at 53 and the
                // first row at 30, which gives 2 rows.
                int liveIndex = Controller.LiveStepIndex;
               

                // loopCount numbers the rows from 1 so it can be compared with availableRows to
                // find the last row.
                int loopCount = 1;

                // Rows are drawn while the whole row ends above wheel A. A live step before the
                // first shown index replaces the first row, and one after the current index
                // replaces the last row. With one available row and a live step, the default start
                // index (live minus one) is below it, so that row shows the live step.
                while (stepInfo.Bottom < wheelA.Y)
                {
                    // Always draw the live index on the first or last row when it is out of view
                    if (liveIndex >= 0
                        && ((loopCount == 1 && liveIndex < drawIndex) 
                            || (loopCount == availableRows && drawIndex < liveIndex)))
                    {
                        DrawStep(g, stepInfo, liveIndex);
                    }
                    else
                    {
                        DrawStep(g, stepInfo, drawIndex);
                    }

                    stepInfo.Offset(0, stepInfo.Height);

                    drawIndex++;
                    loopCount++;
                }
            }

           DrawWheels(g, wheelA, wheelB);
        }

        /// <summary>
        /// Starts one row before the live step so the previous cue stays in view. With live index 5
        /// the rows begin at cue index 4, and a live index of 0 or less gives -1, whose row
        /// ChaseStepInfo leaves blank.
        /// </summary>
        protected virtual int CalculateStartIndex(int availableRows)
        {
            int drawIndex = Controller.LiveStepIndex - 1;

            if (drawIndex < 0)
                drawIndex = -1;

            return drawIndex;
        }

        /// <summary>
        /// Only the live step is inverted, with a black fill and white text; a negative live index
        /// highlights nothing.
        /// </summary>
        protected virtual void DrawStep(Graphics graphics, Rectangle stepInfoArea, int stepIndex)
        {
            int liveIndex = Controller.LiveStepIndex;

            if (liveIndex >= 0 && stepIndex == liveIndex)
            {
                Rectangle r = new Rectangle(stepInfoArea.X, stepInfoArea.Y, stepInfoArea.Width, stepInfoArea.Height);
                // The fill is one pixel wider and taller than the row, so with the Width - 1 row
                // width set in Draw it reaches the full control width.
                r.Width++;
                r.Height++;

                graphics.FillRectangle(Brushes.Black, r);
                graphics.DrawString(ChaseStepInfo(stepIndex), Font, Brushes.White, (RectangleF)stepInfoArea);
            }
            else
            {
                graphics.DrawString(ChaseStepInfo(stepIndex), Font, Brushes.Black, (RectangleF)stepInfoArea);
            }
        }

        /// <summary>
        /// Half-width boxes ItemLines tall sit on the bottom edge one pixel up; wheel A is inset
        /// one pixel per side, and wheel B starts at the midpoint.
        /// </summary>
        protected virtual void CalculateWheelRectangles(out Rectangle wheelABox, out Rectangle wheelBBox)
        {
            wheelABox = Rectangle.Inflate(ItemArea, -1, 0);
            wheelABox.Offset(0, Height - wheelABox.Height - 1);
            wheelBBox = Rectangle.Inflate(ItemArea, 0, 0);
            wheelBBox.Offset(Width / 2, Height - wheelBBox.Height - 1);
        }

        /// <summary>
        /// With ItemLines of 0 or less no boxes are drawn, and without a controller the boxes are
        /// outlined but left empty.
        /// </summary>
        protected virtual void DrawWheels(Graphics graphics, Rectangle wheelABox, Rectangle wheelBBox)
        {
            if (ItemLines > 0)
            {
                graphics.DrawRectangle(Pens.Black, wheelABox);
                if (Controller != null)
                {
                    graphics.DrawString(WheelAText, Font, Brushes.Black, (RectangleF)wheelABox);
                }

                graphics.DrawRectangle(Pens.Black, wheelBBox);
                if (Controller != null)
                {
                    graphics.DrawString(WheelBText, Font, Brushes.Black, (RectangleF)wheelBBox);
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Assigning null runs the setter, which detaches both event handlers so the
            // controller's events no longer call into this disposed control.
            Controller = null;

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SteppedPlaybackWheelDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "SteppedPlaybackWheelDisplay";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
