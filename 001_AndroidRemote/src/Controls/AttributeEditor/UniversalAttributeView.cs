/*
 * Draws one rotary wheel for a fixture attribute and turns touches on it into attribute changes.
 * The editor's WheelAttributes supply the attribute for AttributeIndex, and the attribute's
 * SelectedFunctionIndex picks the selected function. Three stacked sections show the captions at
 * selectedIndex + 1, selectedIndex and selectedIndex - 1. Vertical scrolls on any section add to a
 * wheel position and a pending delta under a lock and queue SendWheelMove, which passes the delta
 * and elapsed time to IncrementAttributeFunction; taps on the top or bottom section fire
 * WheelNudge. Editor and attribute events post display refreshes to the view's queue, and
 * DispatchDraw paints the wheel around the child sections.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.General.ExceptionHandling;

using Weltezo.Screens.Droid;

namespace AndroidRemote.Controls.AttributeEditor
{
    public class UniversalAttributeView : FrameLayout
    {
        /// <summary>
        /// One shared instance, so the SelectedItem setter removes exactly the handler it added.
        /// </summary>
        private EventHandler valueChangedCallback;
        private EventHandler programmerChangedCallback;
        private EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<bool>> selectedFunctionChangedCallback;
        private EventHandler filteredFunctionsChangedCallback;
        /// <summary>
        /// Filled in Top, Mid, Bottom order by Initialize; UpdateDisplayValues relies on that
        /// order, giving index 0 the highest function index.
        /// </summary>
        private List<TextView> sections = new List<TextView>(3);
        
        private TextView Title = null;
        private TextView TopSection = null;
        private TextView MidSection = null;
        private TextView BottomSection = null;
        private View WheelAreaContainer = null;
        
        #region Wheel moving 
        /// <summary>
        /// OnScroll schedules SendWheelMove through this queue, keyed by the attribute index.
        /// </summary>
        InvokeQueue queue = new InvokeQueue();
        /// <summary>
        /// Guards wheelPosition and accumulatedWheelDelta, which OnScroll adds to and SendWheelMove
        /// reads and resets.
        /// </summary>
        private object wheelTurnLockObject = new object();
        
        /// <summary>
        /// Stores the timestamp of the most recent move 
        /// applied by this wheel
        /// </summary>
        private DateTime lastSentWheelMoveTimeStamp;

        /// <summary>
        /// Stores the accumulated delta that the wheel
        /// has been moved by. This is sent at the end 
        /// of the movement.
        /// </summary>
        private double accumulatedWheelDelta;

        /// <summary>
        /// Stores the position of the wheel, for the purpose
        /// of drawing the moving 'knurl'.
        /// </summary>
        private double wheelPosition;

        /// <summary>
        /// This delegate is used to send wheel movements.
        /// </summary>
        private VoidHandler SendWheelMoveDelegate;
        #endregion

        #region Input detection
        /// <summary>
        /// These lists hold the per-section gesture objects built by AddSection for the life of the
        /// view.
        /// </summary>
        List<GestureDetector> detectors = new List<GestureDetector>();
        List<RegionSwipeDetector> listeners = new List<RegionSwipeDetector>();

        private void Initialize()
        {
            this.valueChangedCallback = new EventHandler(SelectedItem_ValueChanged);
            this.programmerChangedCallback = new EventHandler(attribute_ProgrammerChanged);
            this.selectedFunctionChangedCallback = new EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<bool>>(attribute_SelectedFunctionChanged);
            this.filteredFunctionsChangedCallback = new EventHandler(attribute_FilteredFunctionsChanged);

            // Inflating into this view makes the layout's labels its children, so the FindViewById
            // calls below can find them.
            View.Inflate(Context, Resource.Layout.AttributeEditorUniversalView, this);

            this.Title = (TextView)FindViewById(Resource.Id.AttributeTitle);
            this.TopSection = FindViewById<TextView>(Resource.Id.TopSectionLabel);
            this.MidSection = FindViewById<TextView>(Resource.Id.MidSectionLabel);
            this.BottomSection = FindViewById<TextView>(Resource.Id.BottomSectionLabel);
            this.WheelAreaContainer = FindViewById(Resource.Id.WheelArea);

            SetBackgroundColor(new Color(51, 51, 51, 255));
            // Needs the inflated resources; the clip rectangle it builds is provisional until
            // CalculateDrawingMetrics runs at the first draw.
            CacheDrawingObjects();
            // Call order sets list order: index 0 is the top section, 1 the middle, 2 the bottom.
            AddSection(TopSection, 1);
            AddSection(MidSection, 1);
            AddSection(BottomSection, 1);

            // Kept as one delegate so every OnScroll hands the queue the same instance.
            SendWheelMoveDelegate = new VoidHandler(SendWheelMove);
        }

        /// <summary>
        /// Sends the movement built up since the last send. The pending delta is taken and zeroed
        /// in one locked step, so scrolls that arrive during the call wait for the next send rather
        /// than being lost or sent twice.
        /// </summary>
        void SendWheelMove()
        {

            // With no selected function nothing is read or reset, so the pending delta stays and
            // goes out with a later send.
            if (SelectedItem != null)
            {
                DateTime now = DateTime.UtcNow;
                // Elapsed time since the previous send, passed on in seconds; sends 50 ms apart
                // give 0.05.
                TimeSpan delta = now - this.lastSentWheelMoveTimeStamp;
                this.lastSentWheelMoveTimeStamp = now;

                double deltaCt = 0;

                lock (wheelTurnLockObject)
                {
                    deltaCt = this.accumulatedWheelDelta;
                    this.accumulatedWheelDelta = 0;
                }
                
                // Example: scrolls of 30 and 10 px add 15 and 5 to the pending delta, so 20 is
                // sent for this wheel's index.
                this.Editor.FixtureEditor.IncrementAttributeFunction(this.attribtueIndex, (float)deltaCt, delta.TotalSeconds);

            }
        }

        /// <summary>
        /// Gives each section its own listener with that section as Source, so a tap can be traced
        /// back to the section it landed on; the section's touch events are fed straight to its
        /// detector.
        /// </summary>
        private void AddSection(TextView section, float weight)
        {
            sections.Add(section);
            RegionSwipeDetector detector = new RegionSwipeDetector() { Source = section, Parent = this };
            listeners.Add(detector);

            GestureDetector gesture = new GestureDetector(detector);

            detectors.Add(gesture);

            section.Touch += delegate(object sender, View.TouchEventArgs e)
            {
                gesture.OnTouchEvent(e.Event);
            };
        }
        #endregion

        public UniversalAttributeView(Context context) : base(context)
        {
            Initialize();
        }

        public UniversalAttributeView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        #region Editor wrapper
        EditorController editor;
        /// <summary>
        /// Gets and sets the Editor that this view is 
        /// displaying.
        /// </summary>
        public EditorController Editor 
        {
            get { return editor; }
            set
            {
                // Moves the WheelAssignmentChanged subscription; removal with a new delegate works
                // because C# delegates compare equal by target and method.
                if (editor != value)
                {
                    if (editor != null)
                    {
                        editor.FixtureEditor.WheelAttributes.WheelAssignmentChanged -= new EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<int>>(editor_WheelAssignmentChanged);
                    }
                    editor = value;
                    if (editor != null)
                    {
                        editor.FixtureEditor.WheelAttributes.WheelAssignmentChanged += new EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<int>>(editor_WheelAssignmentChanged);
                    }
                    // Resolves the attribute at once, so the view shows the new editor's
                    // assignment or clears when the editor is null.
                    UpdateAttributeAssignment();
                }
            }
        }

        /// <summary>
        /// Posted so the reassignment runs later on the view's queue, after the code raising this
        /// event has finished.
        /// </summary>
        private void editor_WheelAssignmentChanged(object sender, System.EventArgs e)
        {
            // Post till the rest are done.
            base.Post(new Action(()=>{
                UpdateAttributeAssignment();
            }));
        }

        /// <summary>
        /// The result is cast with as, so an assigned object that is not an IFixtureAttribute
        /// leaves Attribute null. With no editor, both the attribute and the selected function are
        /// cleared.
        /// </summary>
        void UpdateAttributeAssignment()
        {
            if (this.Editor != null)
            {
                this.Attribute = this.Editor.FixtureEditor.WheelAttributes.SelectedWheelAttribute(this.AttributeIndex) as IFixtureAttribute;
            }
            else
            {
                this.Attribute = null;
                this.SelectedItem = null;
            }
        }
        #endregion

        #region Properties

        int attribtueIndex;

        public int AttributeIndex
        {
            get { return attribtueIndex; }
            set
            {
                // Only a changed index re-resolves the attribute; the first wheel's index 0
                // matches the field's default and triggers nothing.
                if (attribtueIndex != value)
                {
                    attribtueIndex = value;
                    UpdateAttributeAssignment();
                }
            }
        }

        IFixtureAttribute attribute;
        /// <summary>
        /// The attribute that this view is displaying.
        /// </summary>
        public IFixtureAttribute Attribute 
        {
            get { return attribute; } 
            set
            {
                if (attribute != value)
                {
                    // The outgoing attribute is unsubscribed and then disposed, so this view ends
                    // the life of every attribute it drops, including the one cleared when the
                    // view is disposed.
                    if (attribute != null)
                    {
                        attribute.FilteredFunctionsChanged -= new EventHandler(attribute_FilteredFunctionsChanged);
                        attribute.ProgrammerChanged -= new EventHandler(attribute_ProgrammerChanged);
                        attribute.SelectedFunctionChanged -= new EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<bool>>(attribute_SelectedFunctionChanged);
                        attribute.Dispose();
                    }
                    attribute = value;
                    if (attribute != null)
                    {
                        attribute.FilteredFunctionsChanged += new EventHandler(attribute_FilteredFunctionsChanged);
                        attribute.ProgrammerChanged += new EventHandler(attribute_ProgrammerChanged);
                        attribute.SelectedFunctionChanged += new EventHandler<Weltezo.Titan.Controllers.Handles.EventArgs<bool>>(attribute_SelectedFunctionChanged);
                        // Starts on the attribute's own selected function; a null attribute resets
                        // to index 0, which leaves SelectedItem null.
                        this.SelectedIndex = attribute.SelectedFunctionIndex;

                    }
                    else
                    {
                        this.SelectedIndex = 0;
                    }
                    // Refreshes at once; the SelectedIndex setter has also posted a refresh, so
                    // the labels are updated twice.
                    this.UpdateDisplayValues();
                }
            }
        }

        /// <summary>
        /// A programmer change leaves the selection as it is and only repaints.
        /// </summary>
        void attribute_ProgrammerChanged(object sender, System.EventArgs e)
        {
            base.Post(new Action(() =>
            {
                UpdateDisplayValues();
            }));
        }

        /// <summary>
        /// Both attribute handlers resync selectedIndex directly on the calling thread; only the
        /// repaint that the setter triggers is posted.
        /// </summary>
        void attribute_FilteredFunctionsChanged(object sender, System.EventArgs e)
        {
            this.SelectedIndex = this.attribute.SelectedFunctionIndex;
        }

        void attribute_SelectedFunctionChanged(object sender, System.EventArgs e)
        {
            this.SelectedIndex = this.attribute.SelectedFunctionIndex;
        }

        int selectedIndex;
        /// <summary>
        /// Selected index, which is the index of the topmost
        /// item displayed on the wheel. Everything visible is
        /// the selected index, minus the number of sections, plus one.
        /// </summary>
        public int SelectedIndex 
        {
            get { return selectedIndex; }
            set 
            {
                // The raw value is stored even when out of range. SelectedItem is the function at
                // that index only for 0 to Count - 1; with 5 functions, index 5 or -1 gives null,
                // which hides the range bar and stops SendWheelMove.
                selectedIndex = value;
                if (Attribute != null)
                {
                    if (SelectedIndex >= 0 && SelectedIndex < Attribute.Functions.Count)
                    {
                        this.SelectedItem = Attribute.Functions[SelectedIndex];
                    }
                    else
                    {
                        this.SelectedItem = null;
                    }
                }
                else
                {
                    this.SelectedItem = null;
                }
                // The label refresh is posted, so it runs after the current call returns.
                base.Post(new Action(()=>{
                    UpdateDisplayValues();
                }));
            }
        }

        /// <summary>
        /// A change in the selected function's value reposts a refresh so the captions and the
        /// range bar follow it.
        /// </summary>
        private void SelectedItem_ValueChanged(object sender, System.EventArgs e)
        {
            base.Post(new Action(() =>
            {
                UpdateDisplayValues();
            }));
        }

        FixtureFunction selectedItem = null;
        public FixtureFunction SelectedItem
        {
            get { return selectedItem; }
            private set
            {
                // Moves the ValueChanged subscription to the new function so only the current one
                // triggers refreshes.
                if (selectedItem != null)
                {
                    selectedItem.ValueChanged -= valueChangedCallback;
                }
                selectedItem = value;
                if (selectedItem != null)
                {
                    selectedItem.ValueChanged += valueChangedCallback;
                }
            }
        }

        #endregion

        #region Update visuals

        /// <summary>
        /// Fills the sections from the top down with functions selectedIndex + 1, selectedIndex and
        /// selectedIndex - 1. Example: selectedIndex 0 with 4 functions shows function 1 on top,
        /// function 0 in the middle and an empty bottom, since index -1 is out of range.
        /// </summary>
        void UpdateDisplayValues()
        {
            var offset = sections.Count;

            if (this.selectedIndex - offset < 0)
            {
                offset = selectedIndex;
            }

            IFixtureAttribute attribute = this.Attribute;


            Title.Text = attribute != null ? attribute.Name : string.Empty;

            int sectionIndex = 0;

            for (int attributeIndex = this.selectedIndex + 1; sectionIndex < sections.Count; sectionIndex++, attributeIndex--)
            {
                var section = sections[sectionIndex];
                bool isMid = section == MidSection;

                if (attribute != null && attributeIndex >= 0 && attributeIndex < attribute.Functions.Count)
                {
                    var text = attribute.Functions[attributeIndex].GetCaption(false);

                    // A level-off attribute shows OFF in the middle section and blanks the other
                    // two, whatever their captions.
                    if (attribute.LevelOff)
                    {
                        if (isMid)
                        {
                            text = "OFF";
                        }
                        else
                        {
                            text = string.Empty;
                        }
                    }

                    if (attribute.LevelInContextProgrammer)
                    {
                    }

                    section.Text = text;
                }
                else
                {
                    section.Text = string.Empty;
                }
            }

            // Invalidate schedules a redraw so DispatchDraw repaints the wheel behind the new
            // labels.
            this.Invalidate();
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Builds every paint and nine-patch once so DispatchDraw reuses them on each frame. Each
        /// Color is given as red, green, blue, alpha.
        /// </summary>
        protected void CacheDrawingObjects()
        {
            WhiteOutlinePen = new Android.Graphics.Paint();
            WhiteOutlinePen.Color = Color.White;
            WhiteOutlinePen.SetStyle(Android.Graphics.Paint.Style.Stroke);

            RangeValueBarFill = new Android.Graphics.Paint();
            RangeValueBarFill.Color = new Color(87, 121, 165, 149);
            RangeValueBarFill.SetStyle(Android.Graphics.Paint.Style.Fill);
            
            SelectedFunctionHighlightNotInProgrammerFill = new Paint();
            SelectedFunctionHighlightNotInProgrammerFill.Color = new Color(77, 83, 101, 176);
            SelectedFunctionHighlightNotInProgrammerFill.SetStyle(Android.Graphics.Paint.Style.Fill);

            SelectedFunctionHighlightInProgrammerFill = new Paint();
            SelectedFunctionHighlightInProgrammerFill.Color = new Color(87, 159, 176, 184);
            SelectedFunctionHighlightInProgrammerFill.SetStyle(Android.Graphics.Paint.Style.Fill);

            NudgeArrowPen = new Android.Graphics.Paint();
            NudgeArrowPen.Color = new Color(66, 149, 168, 164);
            NudgeArrowPen.SetStyle(Android.Graphics.Paint.Style.Stroke);
            NudgeArrowPen.StrokeWidth = 2;
            NudgeArrowPen.StrokeJoin = Paint.Join.Miter;
            NudgeArrowPen.AntiAlias = true;

            ScaledBitmapDraw = new Paint();
            ScaledBitmapDraw.AntiAlias = true;
            ScaledBitmapDraw.FilterBitmap = true;
            ScaledBitmapDraw.Dither = true;

            // The casts require these drawables to be nine-patch resources.
            SingleWheelKnurlBitmap = (NinePatchDrawable)Resources.GetDrawable(Resource.Drawable.droid_uniview_knurl);
            WheelShadingBitmap = (NinePatchDrawable)Resources.GetDrawable(Resource.Drawable.droid_uniview_shading);
            WheelBackgroundBitmap = (NinePatchDrawable)Resources.GetDrawable(Resource.Drawable.droid_uniview_background);

            // The background's nine-patch padding becomes wheelPadding, which trims the knurl clip
            // and centres the nudge arrows.
            this.WheelBackgroundBitmap.GetPadding(wheelPadding);

            this.canvasClipRect = new Rect(
                this.wheelAreaRect.Left, this.wheelAreaRect.Top + this.wheelPadding.Top,
                this.wheelAreaRect.Right, this.wheelAreaRect.Bottom - this.wheelPadding.Bottom);
        }
        #endregion

        #region UI and Metrics calculations
        /// <summary>
        /// Set on size changes and inflation and cleared by CalculateDrawingMetrics, so metrics are
        /// recomputed lazily on the next draw.
        /// </summary>
        bool updateMetrics = true;
        
        #region Drawing Caches
        Paint WhiteOutlinePen = null;
        Paint RangeValueBarFill = null;

        Paint ScaledBitmapDraw = null;

        Paint SelectedFunctionHighlightNotInProgrammerFill = null;
        Paint SelectedFunctionHighlightInProgrammerFill = null;
        
        Paint NudgeArrowPen = null;

        NinePatchDrawable WheelBackgroundBitmap;
        NinePatchDrawable WheelShadingBitmap;
        NinePatchDrawable SingleWheelKnurlBitmap;

        #endregion

        #region Region sizes and Margins

        /// <summary>
        /// Only Top, Right and Bottom are copied from the wheel container, so Left stays 0 and the
        /// wheel area starts at this view's left edge.
        /// </summary>
        Rect wheelAreaRect = new Rect(0, 0, 0, 0);
        Rect wheelPadding = new Rect();
        Rect canvasClipRect = new Rect();
        Rect drawKnurlBounds = new Rect();
        Rect centreHighlightRect = new Rect();

        /// <summary>
        /// Pixel metrics: scaleFactor is the display density, margin is one dp, topHeight is the
        /// title height, and innerHeight is what lies below the title minus two margins.
        /// </summary>
        float scaleFactor;
        float margin;
        float topHeight;
        float innerHeight;

        /// <summary>
        /// Inner height in dp divided by 250; DispatchDraw uses it to stretch or squeeze the knurl
        /// size curve.
        /// </summary>
        float wheelHeightFactor;

        /// <summary>
        /// Line endpoints as x, y pairs for Canvas.DrawLines, four floats per segment.
        /// </summary>
        float[] arrowPoints;
        float[] bracketPoints;
        #endregion
        /// <summary>
        /// A size change makes every cached rectangle and line stale.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            updateMetrics = true;
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            this.updateMetrics = true;
        }

        /// <summary>
        /// Derives all drawing geometry from the current layout. Example: density 2, Height 600 and
        /// a 40 px title give margin 2, innerHeight 600 - 40 - 4 = 556 and wheelHeightFactor 556 /
        /// 2 / 250 = 1.112.
        /// </summary>
        void CalculateDrawingMetrics()
        {
            scaleFactor = Resources.DisplayMetrics.Density;
            margin = 1 * scaleFactor;
            topHeight = this.Title.Height;
            innerHeight = Height - topHeight - (margin * 2);
            wheelHeightFactor = innerHeight / scaleFactor / 250;

            if (WheelAreaContainer != null)
            {
                this.wheelAreaRect.Top = this.WheelAreaContainer.Top;
                this.wheelAreaRect.Right = this.WheelAreaContainer.Right;
                this.wheelAreaRect.Bottom = this.WheelAreaContainer.Bottom;

                if (this.wheelPadding != null)
                {
                    this.canvasClipRect = new Rect(
                        this.wheelAreaRect.Left, this.wheelAreaRect.Top + this.wheelPadding.Top,
                        this.wheelAreaRect.Right, this.wheelAreaRect.Bottom - this.wheelPadding.Bottom);
                }

                if (this.MidSection != null)
                {
                    // The centre highlight spans the middle section's height, shifted into this
                    // view's coordinates by the container's Top. It runs from the margin to 4 px
                    // short of the section's right edge.
                    this.centreHighlightRect.Left = (int)this.margin;
                    this.centreHighlightRect.Top = this.MidSection.Top + this.WheelAreaContainer.Top;
                    this.centreHighlightRect.Right = this.MidSection.Right + this.WheelAreaContainer.Left - 4;
                    this.centreHighlightRect.Bottom = this.MidSection.Bottom + this.WheelAreaContainer.Top;
                }
            }

            if (this.wheelPadding != null)
            {
                // Arrow geometry: centred between the padded edges of the wheel area, 40% of the
                // middle section's width long and length / 2.8 high. Example: a 100 px section
                // gives a 40 px arrow about 14 px high.
                float nudgeArrowMarign = 2 * this.scaleFactor;

                float nudgeArrowCenter = (wheelAreaRect.Left + wheelPadding.Left + (wheelAreaRect.Right - wheelPadding.Right)) / 2f;

                float nudgeArrowLength = MidSection.Width * 0.4f;

                float nudgeArrowLeft = nudgeArrowCenter - nudgeArrowLength / 2;
                float nudgeArrowRight = nudgeArrowLeft + nudgeArrowLength;

                float nudgeArrowHeight = (nudgeArrowLength / 2.8f);

                // Six segments: an upward triangle with its apex 2 dp below the wheel area's top,
                // and a downward triangle with its apex 2 dp above its bottom.
                arrowPoints = new float[]
                        {
                            nudgeArrowCenter, wheelAreaRect.Top + nudgeArrowMarign, nudgeArrowRight, wheelAreaRect.Top + nudgeArrowMarign + nudgeArrowHeight,
                            nudgeArrowRight, wheelAreaRect.Top + nudgeArrowMarign + nudgeArrowHeight, nudgeArrowLeft, wheelAreaRect.Top + nudgeArrowMarign + nudgeArrowHeight,

                            nudgeArrowLeft, wheelAreaRect.Top + nudgeArrowMarign + nudgeArrowHeight, nudgeArrowCenter, wheelAreaRect.Top + nudgeArrowMarign,
                            nudgeArrowCenter, wheelAreaRect.Bottom - nudgeArrowMarign, nudgeArrowRight, wheelAreaRect.Bottom - nudgeArrowMarign - nudgeArrowHeight,
                            
                            nudgeArrowRight, wheelAreaRect.Bottom - nudgeArrowMarign - nudgeArrowHeight, nudgeArrowLeft, wheelAreaRect.Bottom - nudgeArrowMarign - nudgeArrowHeight,
                            nudgeArrowLeft, wheelAreaRect.Bottom - nudgeArrowMarign - nudgeArrowHeight, nudgeArrowCenter, wheelAreaRect.Bottom - nudgeArrowMarign,
                        };

                // Three segments forming a bracket open on the right: a top line under the title
                // out to 60% of the width, a left edge, and a bottom line out to 60%.
                bracketPoints = new float[]
                        {
                    this.margin, this.topHeight, this.Width * 0.6f, this.topHeight,
                            this.margin, this.topHeight, this.margin, this.Height - this.margin,
                            this.margin, this.Height - this.margin, this.Width * 0.6f, this.Height - this.margin
                        };
            }
            // Cleared only after every array and rectangle has been rebuilt, so draws between
            // layout changes reuse them.
            this.updateMetrics = false;
        }
        #endregion


        /// <summary>
        /// Paints in layered order: background, clipped knurls, shading, centre highlight and nudge
        /// arrows, then the child sections, a range bar and the bracket on top. The range bar is
        /// drawn only when the selected function has a range; it is 12 px wide and rises from the
        /// bottom by innerHeight times RangeValue, so innerHeight 556 with RangeValue 0.5 gives 278
        /// px.
        /// </summary>
        protected override void DispatchDraw(Canvas canvas)
        {
            if (updateMetrics)
            {
                CalculateDrawingMetrics();
            }


            // draw the background 
            WheelBackgroundBitmap.Bounds = this.wheelAreaRect;
            WheelBackgroundBitmap.Draw(canvas);

            // calculate the initial rolling offset and normalize it to the size of bitmap tile.
            double segmentHeight = 12 * this.scaleFactor * 1.5;

            // The knurl pattern scrolls with wheelPosition, scaled by one over twice the density
            // (at least 1) and wrapped to one segment. Example: density 2 gives 36 px segments,
            // and wheelPosition 100 gives 100 / 4 = 25 px of offset.
            double yOffset = (wheelPosition / Math.Max(1, this.scaleFactor * 2.0)) % segmentHeight;


            // clip the canvas, as we ignore it afterwords.
            canvas.Save();

            // Clipping to the padded wheel area keeps knurls off the background's border; the Save
            // and Restore around it confine the clip to the knurl loop.
            canvas.ClipRect(this.canvasClipRect);

            #region Draw Knurls
            // Knurls are sized by their distance from this midpoint of the wheel area.
            double midY = wheelAreaRect.Height() / 2.0;

            // draw each bitmap with gaps inbetween.
            for (double y = 0 - yOffset; y < wheelAreaRect.Height(); )
            {
                // calculate the distance from the center...
                double distFromCenter = Math.Abs(y - midY) / this.scaleFactor;
                // and calculate the height based on it. This makes the knurls get smaller as they get further from center.
                double currentBitmapScaleHeight = Math.Max(1, distFromCenter * distFromCenter * -0.0007 * Math.Pow(this.wheelHeightFactor, -2) + 12) * this.scaleFactor;


                // Each knurl is 12 dp tall at the centre and shrinks with the square of its
                // distance from it, down to 1 dp; the next one starts 1.5 heights lower. Example:
                // wheelHeightFactor 1 and a knurl 100 dp from centre give 12 - 0.0007 × 10000 = 5
                // dp. Since the height never falls below one dp, y always advances and the loop
                // ends.
                drawKnurlBounds.Left = this.wheelAreaRect.Left;
                // Offset by the container's Top, because y is measured from the top of the wheel
                // area.
                drawKnurlBounds.Top = (int)(y + this.WheelAreaContainer.Top);
                drawKnurlBounds.Right = this.wheelAreaRect.Right;
                drawKnurlBounds.Bottom = (int)(y + currentBitmapScaleHeight + this.WheelAreaContainer.Top);

                // increment the gap factor as we step down the wheel.
                y += (currentBitmapScaleHeight * 1.5);

                SingleWheelKnurlBitmap.Bounds = drawKnurlBounds;
                SingleWheelKnurlBitmap.Draw(canvas);
            }
            #endregion


            // Drops the clip so the shading and everything after it may cover the full area.
            canvas.Restore();

            // Push down the shading 
            WheelShadingBitmap.Bounds = this.wheelAreaRect;
            WheelShadingBitmap.Draw(canvas);

            // highlight the center point
            canvas.DrawRect(this.centreHighlightRect, SelectedFunctionHighlightNotInProgrammerFill);

            // Draw the nudge arrows segments.
            canvas.DrawLines(this.arrowPoints, NudgeArrowPen);

            // draw all the sections.
            base.DispatchDraw(canvas);

            #region Draw Ranges

            // if we have a value that has a range...
            if (this.SelectedItem != null && this.SelectedItem.HasRange)
            {
                // create a fill bar that represents the value.
                float fillHeight = this.innerHeight * ((RangeAttributeFunction)this.SelectedItem).RangeValue;

                // fill it.
                canvas.DrawRect(
                    this.margin,
                    this.Height - this.margin - fillHeight,
                    12 + this.margin,
                    this.Height - this.margin,
                    RangeValueBarFill);
            }
            #endregion

            // finally, draw the white borders.

            canvas.DrawLines(this.bracketPoints, WhiteOutlinePen);
        }
        
        /// <summary>
        /// Set by AttributeEditorView when it assigns the editor; OnTap fires nudges through it.
        /// </summary>
        ContextExecutor executor;
        /// <summary>
        /// Used to execute actions with the appropriate context.
        /// </summary>
        public ContextExecutor ContextExecutor { get { return executor; } set { executor = value; } }

        /// <summary>
        /// Tapping the top section fires Increase and the bottom one Decrease, both carrying this
        /// wheel's index; taps on the middle section do nothing. Any exception, including one from
        /// an unset executor, is logged as critical and not rethrown.
        /// </summary>
        internal void OnTap(View source)
        {
            try
            {

                if (source == this.TopSection)
                {
                    this.ContextExecutor.BeginFireEvent(AttributeEditorView.WheelNudgeEvent, new ActionParameter("direction", "Increase"), new ActionParameter("wheelIndex", this.AttributeIndex));
                }
                else if (source == this.BottomSection)
                {
                    this.ContextExecutor.BeginFireEvent(AttributeEditorView.WheelNudgeEvent, new ActionParameter("direction", "Decrease"), new ActionParameter("wheelIndex", this.AttributeIndex));
                }
            }
            catch (Exception ex)
            {
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
            }
        }

        /// <summary>
        /// GestureDetector reports distanceY as the movement since the previous scroll event,
        /// positive when the finger moves up. A distanceY of 30 turns the knurls by 10 and adds 15
        /// to the pending delta.
        /// </summary>
        internal void OnScroll(float distanceY)
        {
            lock (this.wheelTurnLockObject)
            {
                wheelPosition += (distanceY / 3);
                this.accumulatedWheelDelta += (distanceY / 2);
            }
            // Queues a send keyed by this wheel's index; SendWheelMove sends whatever delta has
            // built up by the time it runs.
            queue.UniqueInvoke(this.attribtueIndex, SendWheelMoveDelegate);
            // Redraws the knurls at the new wheel position.
            this.Invalidate();
        }

        bool isDisposed = false;

        protected override void Dispose(bool disposing)
        {
            this.isDisposed = true;
            // Clearing the editor unsubscribes from wheel assignment changes, and drops,
            // unsubscribes from and disposes the attribute and the selected function.
            this.Editor = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Binds one section to the wheel: confirmed single taps go to OnTap with that section as
    /// source, and every scroll goes to OnScroll with its vertical distance. Both still return the
    /// base listener's result.
    /// </summary>
    internal class RegionSwipeDetector : GestureDetector.SimpleOnGestureListener
    {
        public View Source { get; set; }
        public UniversalAttributeView Parent { get; set; }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            Parent.OnTap(this.Source);
            return base.OnSingleTapConfirmed(e);
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            Parent.OnScroll(distanceY);
            return base.OnScroll(e1, e2, distanceX, distanceY);


        }
    }
}
