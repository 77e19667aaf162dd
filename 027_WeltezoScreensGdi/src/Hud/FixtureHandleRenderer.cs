/*
 * Draws one fixture handle as a GDI tile. UpdateStateInfo reads the FixtureStateInfo of the bound
 * FixtureHandle and turns intensity, legend, times, time mask, shape parameters and fixture order
 * into display strings and brush colours. It then picks one DisplayMode. Setting Display to a
 * different mode reruns ConfigureClientRectangle, which places the level bar, intensity, fixture
 * info and the rectangles that mode needs within the first and second halves of the tile.
 * DoDrawing then paints the shared layers and one mode overlay, reading the strings and rectangles
 * those two steps left in the fields.
 */
using System;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers;
using System.Windows.Forms;
using Weltezo.Titan.Controllers.Handles;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using System.Drawing;
using Weltezo.Screens.Gdi.Properties;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using static Weltezo.Titan.Controllers.ShapeEditor;

namespace Weltezo.Screens.Gdi.Hud
{
    public class FixtureHandleRenderer : HandleRenderer
    {
        protected RectangleF intensityRectangle;
        protected float intensityHeight;
        protected StringFormat intensityFormat;

        protected Font IntensityFont { get { return SmallFont; } }
        /// <summary>
        /// The intensity text takes whatever width the user number does not. For example, a
        /// UserNumberWidthProportion of 0.4 gives 0.6 here, and SetFixtureIntensityRectangle
        /// right-aligns a strip 60% as wide as its rectangle.
        /// </summary>
        protected virtual float IntensityWidthProportion { get { return 1 - UserNumberWidthProportion; } }
        protected string intenstiyPercentage = "";

        protected string IntensityPercentage { get { return intenstiyPercentage; } set { intenstiyPercentage = value; } }

        protected RectangleF fixtureInfoRectangle;
        protected StringFormat fixtureInfoFormat;
        protected string fixtureInfo;
        private DisplayMode displayMode = DisplayMode.Normal;

        /// <summary>
        /// Exactly one mode is current at a time. It decides which extra rectangles
        /// ConfigureClientRectangle lays out and which overlay DoDrawing paints.
        /// </summary>
        enum DisplayMode
        {
            Normal,
            FixtureOrder,
            AttributeTimes,
            TimeMask,
            ShapeParameters
        }

        protected Font FixtureInfoFont { get { return BigFont; } }

        protected string FixtureInfo { get { return fixtureInfo; } set { fixtureInfo = value; } }

        private DisplayMode Display
        {
            get { return displayMode; }
            // Layout is redone only on a real change of mode, and only once FullRectangle has a
            // positive width. That way no layout runs before the tile has been given a size.
            set { if (displayMode != value) { displayMode = value; if (FullRectangle.Width > 0) ConfigureClientRectangle(FullRectangle); } }
        }

        protected Font fixtureOrderFont;
        protected RectangleF fixtureOrderRectangle;
        protected StringFormat fixtureOrderFormat;
        protected Brush fixtureOrderBrush = new SolidBrush(Color.FromArgb(200, 189, 251, 123));

        private string fixtureOrder = null;

        protected RectangleF contextInfoTopRectangle;
        protected RectangleF contextInfoBottomRectangle;
        protected SolidBrush delayTimeBrush = new SolidBrush(Color.White);
        protected SolidBrush fadeTimeBrush = new SolidBrush(Color.White);
        /// <summary>
        /// The delay and fade text is tinted by time type: one colour for individual times, another
        /// for global ones. Both have alpha 130, so they are partly transparent.
        /// </summary>
        protected Color timeIndividualColour = Color.FromArgb(130, 251, 124, 227);
        protected Color timeGlobalColour = Color.FromArgb(130, 189, 251, 123);

        public string FixtureOrderNumber { get { return fixtureOrder; } set { fixtureOrder = value; } }
        private string delayTime = "";
        public string DelayTime { get { return delayTime; } set { delayTime = value; } }
        private string fadeTime = "";
        public string FadeTime { get { return fadeTime; } set { fadeTime = value; } }

        protected RectangleF maskRectangle;
        protected float maskHeight;
        protected const float maskWidthProportion = 1f;
        /// <summary>
        /// SetLegendRectangle sets this flag. It is false in FixtureOrder mode, and in TimeMask
        /// mode it is true only when the tile is tall enough. DrawMask skips drawing when it is
        /// false.
        /// </summary>
        protected bool drawMask = true;
        private string mask = "mask";
        protected StringFormat maskFormat;
        protected Font MaskFont { get { return SmallFont; } }

        protected string Mask { get { return mask; } set { mask = value; } }

        private string shapeFirstValue;
        private string shapeSecondValue;
        protected SolidBrush shapeParamBrush = new SolidBrush(Color.White);

        /// <summary>
        /// MaskFont and IntensityFont both return SmallFont, so their cached heights go stale
        /// whenever SmallFont changes. The mask, legend and intensity layout methods below read
        /// these cached heights.
        /// </summary>
        protected override void SmallFontChanged()
        {
            base.SmallFontChanged();
            maskHeight = MaskFont.GetHeight();
            intensityHeight = IntensityFont.GetHeight();
        }

        public string ShapeFirstValue { get => shapeFirstValue; set => shapeFirstValue = value; }
        public string ShapeSecondValue { get => shapeSecondValue; set => shapeSecondValue = value; }

        protected Color inProgrammerColor = Color.Black;

        private bool inProgrammer = false;

        public bool InProgrammer { get { return inProgrammer; } set { inProgrammer = value; } }

        /// <summary>
        /// The `as` cast yields null if the bound handle is not a FixtureHandle. UpdateStateInfo
        /// dereferences the result without a check, so this renderer expects to be bound to a
        /// FixtureHandle.
        /// </summary>
        private FixtureHandle FixtureHandle { get { return BoundHandle as FixtureHandle; } }

        /// <summary>
        /// When info or its FixtureInfo is null, nothing is copied and a verbose entry is logged.
        /// Enabled is synced with the handle in both cases.
        /// </summary>
        public override void UpdateStateInfo()
        {
            FixtureStateInfo info = FixtureHandle.Info;
            if (info != null && info.FixtureInfo != null)
            {
                this.Level = info.FixtureInfo.Intensity;

                // A negative intensity leaves the percentage text empty. Any other value is shown
                // as a whole percentage.
                if (info.FixtureInfo.Intensity < 0f)
                {
                    IntensityPercentage = String.Empty;
                }
                else
                {
                    // The value is rounded to a whole percent, so 0.456 gives "46". Anything above
                    // 0.99 gives "FL", and the argument is then ignored because that format has no
                    // placeholder. Exactly 0.99 still gives "99".
                    IntensityPercentage = String.Format(info.FixtureInfo.Intensity > 0.99 ? "FL" : "{0:0}", info.FixtureInfo.Intensity * 100);
                }

                // When info.Legend is null or empty, the short name is shown. Otherwise the legend
                // comes from FixtureInfo.
                if (String.IsNullOrEmpty(info.Legend))
                {
                    this.Legend = info.ShortName;
                }
                else
                {
                    this.Legend = info.FixtureInfo.Legend;
                }

                this.InProgrammer = info.FixtureInfo.IsInContextProgrammer;
                this.FixtureInfo = info.Model;
                this.SetBackground(info.Swatch, true);
                this.UserNumber = info.FixtureInfo.UserNumber.ToString();

                // Delay and fade strings change only when times exist, otherwise they keep their
                // old text. That text is drawn only in AttributeTimes mode, which is chosen only
                // when HasTimes is true.
                if(info.HasTimes)
                {
                    this.DelayTime = "D = " + info.Times.Delay.ToString(true);

                    // The existing brush colour is changed in place. Global and
                    // TimeBasedOnGlobalTime share the global colour, Individual gets the
                    // individual colour, and any other usage falls back to foregroundColour. The
                    // fade switch below follows the same rules.
                    switch (info.Times.Delay.Time.TimeType)
                    {
                        case Acw.Titan.AcwTimeUsage.Global:
                        case Acw.Titan.AcwTimeUsage.TimeBasedOnGlobalTime:
                            delayTimeBrush.Color = timeGlobalColour;
                            break;
                        case Acw.Titan.AcwTimeUsage.Individual:
                            delayTimeBrush.Color = timeIndividualColour;
                            break;
                        default:
                            delayTimeBrush.Color = this.foregroundColour;
                            break;
                    }

                    this.FadeTime = "F = " + info.Times.Fade.ToString(true);
                    switch (info.Times.Fade.Time.TimeType)
                    {
                        case Acw.Titan.AcwTimeUsage.Global:
                        case Acw.Titan.AcwTimeUsage.TimeBasedOnGlobalTime:
                            fadeTimeBrush.Color = timeGlobalColour;
                            break;
                        case Acw.Titan.AcwTimeUsage.Individual:
                            fadeTimeBrush.Color = timeIndividualColour;
                            break;
                        default:
                            fadeTimeBrush.Color = this.foregroundColour;
                            break;
                    }
                }

                // Without time groups the Mask text is left as it was, starting as "mask". It is
                // drawn only in TimeMask mode, which requires HasTimeGroups.
                if (info.HasTimeGroups)
                {
                    this.Mask = AcwRecordMaskExtensions.ToString(info.TimeGroups.Value);
                }

                // When no shape parameter is selected, both shape strings keep their previous
                // values. They are drawn only in ShapeParameters mode.
                if (info.ShapeParameterDisplay != 0)
                {
                    switch (info.ShapeParameterDisplay)
                    {
                        case ShapeParameters.Speed:
                            // Log10 below 1 means a speed under 10, which is shown with one
                            // decimal: 2.5 gives "Sp=2.5s" and 12.3 gives "Sp=12s". A speed of 0
                            // gives negative infinity, which is below 1, so it shows "Sp=0.0s".
                            // Size 0.5 gives "Sz=50%".
                            ShapeFirstValue = String.Format(Math.Log10(info.ShapeInfo.Speed) < 1 ? "Sp={0:0.0}s" : "Sp={0:0}s", info.ShapeInfo.Speed);
                            ShapeSecondValue = String.Format(info.ShapeInfo.Size > 0.99 ? "Sz=FL" : "Sz={0:0}%", info.ShapeInfo.Size * 100);
                            break;
                        case ShapeParameters.Phase:
                            ShapeFirstValue = $"Ph={info.ShapeInfo.Phase:0}°";
                            // Phase is in degrees, and the second value is 360 divided by the
                            // phase. For example, 90 gives "Ph=90°" and "Sp=4". Phases below 0.2,
                            // including 0, show "Sp=1" instead of dividing 360 by a value near
                            // zero.
                            if (info.ShapeInfo.Phase < 0.2)
                            {
                                ShapeSecondValue = $"Sp=1";
                            }
                            else
                            {
                                ShapeSecondValue = $"Sp={360 / info.ShapeInfo.Phase:0}";
                            }
                            break;
                        case ShapeParameters.PhaseOffset:
                            // Offsets under 10 keep one decimal, so 7.4 gives "Po=7.4°" and 45
                            // gives "Po=45°". This parameter has no second line, so that text is
                            // blanked.
                            ShapeFirstValue = String.Format(Math.Log10(info.ShapeInfo.PhaseOffset) < 1 ? "Po={0:0.0}°" : "Po={0:0}°", info.ShapeInfo.PhaseOffset);
                            ShapeSecondValue = "";
                            break;
                        default:
                            ShapeFirstValue = "";
                            ShapeSecondValue = "";
                            break;
                    }
                }

                // Modes are chosen by priority: editing fixture order comes first, then times,
                // then time groups, then shape parameters, and Normal otherwise. A fixture with
                // both times and time groups therefore shows only its times.
                if(info.EditingFixtureOrder)
                {
                    Display = DisplayMode.FixtureOrder;

                    if (info.FixtureOrderNumber < 0)
                    {
                        FixtureOrderNumber = "X";
                    }
                    else
                    {
                        // The number is cast to int, which truncates, and then shown one-based. So
                        // 0 gives "1" and 2.7 gives "3". Any negative number shows "X".
                        FixtureOrderNumber = ((((int)info.FixtureOrderNumber) + 1).ToString());
                    }
                }
                else if (info.HasTimes)
                {
                    Display = DisplayMode.AttributeTimes;
                }
                else if (info.HasTimeGroups)
                {
                    Display = DisplayMode.TimeMask;
                }
                else if(info.ShapeParameterDisplay != 0)
                {
                    Display = DisplayMode.ShapeParameters;
                }
                else
                {
                    Display = DisplayMode.Normal;
                }

                this.SelectedStateChanged();

            }
            else
            {
                ExceptionManager.LogException(new ObvolinExpertPanelException("Something fishy with null fixture info"), TraceEventType.Verbose);
            }

            this.Enabled = BoundHandle.Enabled;
        }

        /// <summary>
        /// Every text format is centred horizontally. Intensity text is aligned to the bottom of
        /// its rectangle so it sits on the tile's lower edge, and the others are centred
        /// vertically.
        /// </summary>
        public FixtureHandleRenderer(Handle handle, Control parentControl, ProgrammerController programmers)
            :
            base(handle, parentControl)
        {
            this.SetBackgroundImage(Resources.FixtureIcon);

            // The background colours come from GetColorFromConfig under these keys, with the
            // listed RGB components passed as well.
            this.normalBackgroundColor = GetColorFromConfig("FixtureBackgroundColour", 28, 30, 35);
            this.inProgrammerColor = GetColorFromConfig("FixtureInProgrammerColour", 40, 48, 73);

            this.fixtureInfoFormat = new StringFormat(StringFormat.GenericTypographic);
            this.fixtureInfoFormat.Alignment = StringAlignment.Center;
            this.fixtureInfoFormat.LineAlignment = StringAlignment.Center;

            this.fixtureOrderFormat = new StringFormat(StringFormat.GenericTypographic);
            this.fixtureOrderFormat.Alignment = StringAlignment.Center;
            this.fixtureOrderFormat.LineAlignment = StringAlignment.Center;

            this.maskFormat = new StringFormat(StringFormat.GenericTypographic);
            this.maskFormat.Alignment = StringAlignment.Center;
            this.maskFormat.LineAlignment = StringAlignment.Center;


            this.intensityFormat = new StringFormat(StringFormat.GenericTypographic);
            this.intensityFormat.Alignment = StringAlignment.Center;
            this.intensityFormat.LineAlignment = StringAlignment.Far;

            this.shapeParamBrush.Color = GetColorFromConfig("ShapeParamForegroundColour", 200, 189, 251, 123);

            this.programmers = programmers;
        }

        protected ProgrammerController programmers { get; set; }

        /// <summary>
        /// Priority order: highlight first. Preview Selected uses the selected colour and DeSelected
        /// uses the normal colour. With no preview, the order is selected, active, in-programmer,
        /// then normal. With no handle bound the colour is black.
        /// </summary>
        protected override Color BackgroundColour
        {
            get
            {
                if (BoundHandle != null)
                {

                    if (BoundHandle.Highlighted)
                    {
                        return this.highlightBackgroundColour;
                    }
                    else if (BoundHandle.PreviewSelected == PreviewState.Selected)
                    {
                        return this.selectedBackgroundColour;
                    }
                    else if (BoundHandle.PreviewSelected == PreviewState.DeSelected)
                    {
                        return this.normalBackgroundColor;
                    }
                    else
                    {
                        if (BoundHandle.Selected)
                        {
                            return this.selectedBackgroundColour;
                        }
                        else if (BoundHandle.Active)
                        {
                            return this.activeBackgroundColour;
                        }
                        else if (InProgrammer)
                        {
                            return this.inProgrammerColor;
                        }
                        else
                        {
                            return this.normalBackgroundColor;
                        }
                    }
                }
                else
                {
                    return Color.Black;
                }
            }
        }

        /// <summary>
        /// The base layout is given FirstHalfRectangle, not the argument. The level bar alone uses
        /// the whole argument. The intensity strip also sits in the first half, and fixture info
        /// fills the second half except in FixtureOrder mode, where the order number takes that
        /// space. Normal mode adds no extra rectangle.
        /// </summary>
        protected override void ConfigureClientRectangle(RectangleF ClientRectangle)
        {
            base.ConfigureClientRectangle(FirstHalfRectangle);
            SetLevelBarRectangle(ClientRectangle);
            SetFixtureIntensityRectangle(FirstHalfRectangle);

            if (Display != DisplayMode.FixtureOrder)
            {
                SetFixtureInfoRectangle(SecondHalfRectangle);
            }

            if (Display == DisplayMode.FixtureOrder)
            {
                // With double info mode, the order number fills the second half outright. Without
                // it, the number uses the full tile below a one-line legend.
                if (doubleInfoMode)
                {
                    SetFixtureOrderRectangle(SecondHalfRectangle, true);
                }
                else
                {
                    SetFixtureOrderRectangle(FullRectangle, false);
                }
            }
            else if (Display == DisplayMode.AttributeTimes || Display == DisplayMode.ShapeParameters)
            {
                // Times and shape parameters share the two context rows. SetContextInfoRectangles
                // edits legendRectangle in place, so it must come after the step that sets that
                // rectangle.
                SetContextInfoRectangles(FirstHalfRectangle);
            }
            else if (Display == DisplayMode.TimeMask)
            {
                SetMaskRectangle(FirstHalfRectangle);
            }
        }

        protected void SetContextInfoRectangles(RectangleF clientRectangle)
        {
            // The tall branch needs more than 3.3 big-font lines of height. For example, with
            // bigFontHeight 20 and height 100, topMargin is 40 + 5 = 45 and the legend loses 45.
            // The top row starts at Y + 55 − userNumberHeight, and the bottom row starts 22.5
            // lower. Each row is bigFontHeight tall.
            if (clientRectangle.Height > bigFontHeight * 3.3)
            {
                float topMargin = bigFontHeight * 2 + (clientRectangle.Height * 0.05f);

                legendRectangle.Height -= topMargin;

                contextInfoTopRectangle = new RectangleF(clientRectangle.X,
                    clientRectangle.Y + clientRectangle.Height - topMargin - userNumberHeight,
                    clientRectangle.Width, bigFontHeight);

                contextInfoBottomRectangle = new RectangleF(clientRectangle.X,
                    clientRectangle.Y + clientRectangle.Height - topMargin / 2 - userNumberHeight,
                    clientRectangle.Width, bigFontHeight);
            }
            else
            {
                // In a short tile the legend is hidden, and the space above the user number (when
                // drawn) is split into two equal rows. For example, a height of 50 with a 14-high
                // user number row gives two rows of 18.
                float topMargin = (clientRectangle.Height - (drawUserNumber ? userNumberRectangle.Height : 0)) / 2;
                legendRectangle.Height = 0;

                contextInfoTopRectangle = new RectangleF(clientRectangle.X,
                    clientRectangle.Y,
                    clientRectangle.Width, topMargin);

                contextInfoBottomRectangle = new RectangleF(clientRectangle.X,
                    clientRectangle.Y + topMargin, 
                    clientRectangle.Width, topMargin);
            }
        }

        protected override void SetLegendRectangle(RectangleF clientRectangle)
        {
            // In FixtureOrder mode the legend is one big-font line at the top. Inflate(0, 4) grows
            // it 4 above and 4 below, so it ends up bigFontHeight + 8 high. The mask is switched
            // off in this mode.
            if (Display == DisplayMode.FixtureOrder)
            {
                legendRectangle = new RectangleF(clientRectangle.X, clientRectangle.Y, clientRectangle.Width, bigFontHeight);
                legendRectangle.Inflate(0, 4f);
                drawMask = false;
            }
            else
            {
                base.SetLegendRectangle(clientRectangle);

                if (Display == DisplayMode.TimeMask)
                {
                    // The mask needs more than two mask lines plus the user number row. For
                    // example, with maskHeight 12 and userNumberHeight 14 the height must exceed
                    // 38. When the mask fits, the legend gives up one mask line for it.
                    drawMask =
                        clientRectangle.Height > maskHeight * 2 + userNumberHeight;

                    if (drawMask)
                    {
                        legendRectangle.Height -= maskHeight;
                    }
                }
            }
        }

        protected void SetFixtureOrderRectangle(RectangleF clientRectangle, bool fill)
        {
            // In fill mode the whole rectangle is used. Otherwise the legend line and, when drawn,
            // the user number row are taken off the height.
            float availHeight = clientRectangle.Height - (fill ? 0 : bigFontHeight + (drawUserNumber ? userNumberHeight : 0));

            // The minimum big font size is scaled by how many big-font lines fit, then reduced to
            // 90% in fill mode or 80% otherwise, and never drops below smallFontMinSize. For
            // example, with bigFontMinSize 10, bigFontHeight 20 and availHeight 80 (not fill), the
            // size is 10/20 × 80 × 0.8 = 32 points.
            float adjMinFontHeight = ((bigFontMinSize / bigFontHeight) * availHeight) * (fill ? .9f : .8f);
            adjMinFontHeight = (adjMinFontHeight < smallFontMinSize) ? smallFontMinSize : adjMinFontHeight;

            // The rectangle is shifted 2 to the right. When not in fill mode it starts below the
            // legend line.
            fixtureOrderRectangle = new RectangleF(clientRectangle.X + 2,
                clientRectangle.Y + (fill ? 0 : bigFontHeight), clientRectangle.Width, availHeight);

            fixtureOrderFont = new Font(bigFontName, adjMinFontHeight, GraphicsUnit.Point);
        }

        protected virtual void SetFixtureInfoRectangle(RectangleF ClientRectangle)
        {
            fixtureInfoRectangle = new RectangleF(
                ClientRectangle.X, ClientRectangle.Y,
                ClientRectangle.Width, ClientRectangle.Height);
        }

        protected virtual void SetMaskRectangle(RectangleF ClientRectangle)
        {
            // The mask line sits at the bottom of the first half, directly above the user number
            // row, and is nudged 2 down. For example, a half with Y 0 and height 100,
            // userNumberHeight 14 and maskHeight 12 puts it at Y 76.
            maskRectangle = new RectangleF(
                ClientRectangle.X, ClientRectangle.Y + ClientRectangle.Height - userNumberHeight - maskHeight + 2,
                ClientRectangle.Width, maskHeight);
        }

        protected virtual void SetFixtureIntensityRectangle(RectangleF ClientRectangle)
        {
            // The strip is right-aligned at the bottom. For example, with width 100 and a
            // proportion of 0.6 it starts at X + 40, is 60 wide, and is one intensity line high.
            intensityRectangle = new RectangleF(
                ClientRectangle.X + ClientRectangle.Width - ClientRectangle.Width * IntensityWidthProportion,
                ClientRectangle.Y + ClientRectangle.Height - intensityHeight,
                ClientRectangle.Width * IntensityWidthProportion, intensityHeight);
        }

        /// <summary>
        /// The shared layers are painted in order: background, icon, level bar, user number,
        /// intensity, legend. The mode overlay is painted over them.
        /// </summary>
        protected override void DoDrawing(Graphics graphics)
        {
            DrawBackground(graphics);
            DrawBackgroundImage(graphics);
            DrawLevelBar(graphics);
            DrawUserNumber(graphics);
            DrawIntensityPercentage(graphics);
            DrawLegend(graphics);

            switch (Display)
            {
                case DisplayMode.FixtureOrder:
                    DrawFixtureOrderNumber(graphics);
                    // FixtureOrder returns early, so fixture info is never painted over the order
                    // number. In double info mode the order number occupies the second half, where
                    // fixture info would otherwise go.
                    return;

                case DisplayMode.TimeMask:
                    DrawMask(graphics);
                    break;

                case DisplayMode.AttributeTimes:
                    DrawTimes(graphics);
                    break;

                case DisplayMode.ShapeParameters:
                    DrawShapeInfo(graphics);
                    break;

                default:
                    break;
            }

            if(doubleInfoMode)
            {
                DrawFixtureInfo(graphics);
            }
        }

        private void DrawFixtureOrderNumber(Graphics graphics)
        {
            graphics.DrawString(this.FixtureOrderNumber, this.fixtureOrderFont, this.fixtureOrderBrush, this.fixtureOrderRectangle,
                this.fixtureOrderFormat);
        }

        /// <summary>
        /// Times use the legend font and format. Each line is tinted by its own brush, whose colour
        /// UpdateStateInfo set from the time type.
        /// </summary>
        private void DrawTimes(Graphics graphics)
        {
            graphics.DrawString(this.DelayTime, this.LegendFont, this.delayTimeBrush,
                                   this.contextInfoTopRectangle,
                                   this.legendFormat);

            graphics.DrawString(this.FadeTime, this.LegendFont, this.fadeTimeBrush,
                                   this.contextInfoBottomRectangle,
                                   this.legendFormat);
        }

        private void DrawShapeInfo(Graphics graphics)
        {
            graphics.DrawString(this.ShapeFirstValue, this.LegendFont, this.shapeParamBrush,
                                   this.contextInfoTopRectangle,
                                   this.legendFormat);

            graphics.DrawString(this.ShapeSecondValue, this.LegendFont, this.shapeParamBrush,
                                   this.contextInfoBottomRectangle,
                                   this.legendFormat);
        }

        protected virtual void DrawFixtureInfo(Graphics graphics)
        {
            graphics.DrawString(this.FixtureInfo, this.FixtureInfoFont, this.foregroundBrush,
                this.fixtureInfoRectangle,
                this.fixtureInfoFormat);
        }

        protected virtual void DrawMask(Graphics graphics)
        {
            if (this.drawMask)
            {
                graphics.DrawString(this.mask, this.MaskFont, this.foregroundBrush,
                    this.maskRectangle,
                    this.maskFormat);
            }
        }

        /// <summary>
        /// Intensity appears only when drawUserNumber is set, so it shows and hides together with
        /// the user number.
        /// </summary>
        protected virtual void DrawIntensityPercentage(Graphics graphics)
        {
            if (this.drawUserNumber)
            {
                graphics.DrawString(this.IntensityPercentage, this.IntensityFont, this.foregroundBrush,
                    this.intensityRectangle,
                    this.intensityFormat);
            }
        }

        /// <summary>
        /// After the base cleanup, this disposes the two brushes created in this class's field
        /// initialisers. The null check on fixtureOrderBrush guards both calls.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (this.fixtureOrderBrush != null)
            {
                this.fixtureOrderBrush.Dispose();
                this.shapeParamBrush.Dispose();
            }
        }
    }
}
