/*
 * Shows the delay and fade times of the fixture attribute assigned to one wheel index. Editor and
 * index are handled as in the plain attribute control, but the fetched attribute must be an
 * IFixtureAttribute. The FixtureAttribute setter subscribes to FadeChanged and DelayChanged and
 * copies the current times into AttributeFade and AttributeDelay. Those setters rebuild the
 * display strings through GetAcwTimeSpanDisplay, which also reruns when TimeCodeDisplayMode
 * changes. Draw shows a header with the name, a centre box with the name, a delay box above it and
 * a fade box below it. A box is filled black with white text when its time is in the programmer,
 * and EditDelay picks which of the two boxes gets an outline.
 */
using System;
using System.Windows.Forms;
using Titan = Weltezo.Titan;
using Controllers = Weltezo.Titan.Controllers;
using System.Drawing;
using Weltezo;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Acw.Titan;


namespace Weltezo.Screens.Gdi
{
    [LayoutControlAttribute("FixtureAttributeTimesControl")]
	public class WheelFixtureAttributeTimesScroll : ScreenControl
	{
        /// <summary>
        /// These fields are initialised directly, not through the setters, so AttributeDelayDisplay
        /// and AttributeFadeDisplay stay null until a time is assigned.
        /// </summary>
        private AcwTimeSpan attributeDelay = AcwTimeUsage.NotSet;
        private AcwTimeSpan attributeFade = AcwTimeUsage.NotSet;

		private Weltezo.Titan.Controllers.EditorController editor;
		private int attribtueIndex;
        private Controllers.IFixtureAttribute fixtureAttribute;
		private bool moreAttributesExist;
        private bool editDelay;
        private bool timeCodeDisplayMode;


        public delegate void AttributeTimeHandler(AttributeTime attrib);
       
        private System.ComponentModel.IContainer components;
        private int itemLines = 2;

        public WheelFixtureAttributeTimesScroll()
		{
			InitializeComponent();
		}

		#region Control Properties
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();


            if(Properties != null)
            {
                Weltezo.Menus.ActionParameter parameter;
                if(Properties.TryGetValue("Editor", out parameter))
                    this.Editor = parameter.Value as Weltezo.Titan.Controllers.EditorController;

                if (Properties.TryGetValue("WheelIndex", out parameter))
                    this.AttributeIndex = (int)parameter.Value;

                if (Properties.TryGetValue("MoreAttributesToShow", out parameter))
                    this.MoreAttributesExist = (bool)parameter.Value;

                // The value's text is parsed by name as an AttributeElement. Only Delay turns
                // EditDelay on. An unknown name makes Enum.Parse throw ArgumentException.
                if (Properties.TryGetValue("EditDelay", out parameter))
                    this.EditDelay = ((AttributeElement)Enum.Parse(typeof(AttributeElement), parameter.Value.ToString())) == AttributeElement.Delay;

                // Same effect as TryGetValue. A value that is not a bool throws on unboxing.
                if (Properties.ContainsKey("TimeCodeDisplayMode"))
                    this.TimeCodeDisplayMode = (bool)Properties["TimeCodeDisplayMode"].Value;
            }
        }

        public Weltezo.Titan.Controllers.EditorController Editor
        {
            get
            {
                return editor;
            }

            set
            {
                if (editor != value)
                {
                    if (editor != null)
                        editor.FixtureEditor.WheelAttributes.WheelAssignmentChanged -= new EventHandler<EventArgs<int>>(editor_WheelAssignmentChanged);

                    editor = value;

                    if (editor != null)
                        editor.FixtureEditor.WheelAttributes.WheelAssignmentChanged += new EventHandler<EventArgs<int>>(editor_WheelAssignmentChanged);

                    UpdateAttributeAssignment();

                }
            }
        }

        void editor_WheelAssignmentChanged(object sender, EventArgs e)
        {
            UpdateAttributeAssignment();
        }

        private void UpdateAttributeAssignment()
        {
            // The as-cast turns an attribute that is not an IFixtureAttribute into null, so the
            // control resets as if nothing were assigned.
            FixtureAttribute = (Editor != null) ? Editor.FixtureEditor.WheelAttributes.SelectedWheelAttribute(this.AttributeIndex) as IFixtureAttribute : null;
        }
		
		public int AttributeIndex
		{
			get { return attribtueIndex; }
			set 
			{ 
				if(attribtueIndex != value)
				{
					attribtueIndex = value;
                    UpdateAttributeAssignment();
				}
			}
		}

        public IFixtureAttribute FixtureAttribute
		{
            get { return fixtureAttribute; }
			set
			{
                // The handlers are removed from the old attribute before new ones are attached, so
                // events from a previously shown attribute stop reaching this control.
                if (fixtureAttribute != value)
				{
                    if (fixtureAttribute != null)
                    {
                        fixtureAttribute.FadeChanged -= new EventHandler<AttributeTimeEventArgs>(fixtureAttribute_FadeChanged);
                        fixtureAttribute.DelayChanged -= new EventHandler<AttributeTimeEventArgs>(fixtureAttribute_DelayChanged);
                    }

                    fixtureAttribute = value;

                    if (fixtureAttribute != null)
                    {
                        fixtureAttribute.FadeChanged += new EventHandler<AttributeTimeEventArgs>(fixtureAttribute_FadeChanged);
                        fixtureAttribute.DelayChanged += new EventHandler<AttributeTimeEventArgs>(fixtureAttribute_DelayChanged);
                       

                        // A missing fade shows as NotSet. A missing delay below is set to Disabled
                        // instead, and both display as "Global".
                        if (fixtureAttribute.Fade == null)
                        {
                            this.AttributeFade = AcwTimeUsage.NotSet;
                            this.AttributeFadeInProgrammer = false;
                            this.IsAttributeFadeOff = false;
                        }
                        else
                        {
                            this.AttributeFade = fixtureAttribute.Fade.Time;
                            // Any time type other than NotSet, Off included, counts as in the
                            // programmer and is drawn inverted.
                            this.AttributeFadeInProgrammer = (fixtureAttribute.Fade.Time.TimeType != AcwTimeUsage.NotSet);
                            this.IsAttributeFadeOff = (fixtureAttribute.Fade.Time.TimeType == AcwTimeUsage.Off);
                        }

                        if (fixtureAttribute.Delay == null)
                        {
                            this.AttributeDelay = AcwTimeUsage.Disabled;
                            this.AttributeDelayInProgrammer = false;
                            this.IsAttributeDelayOff = false;
                        }
                        else
                        {
                            this.AttributeDelay = fixtureAttribute.Delay.Time;
                            this.AttributeDelayInProgrammer = (fixtureAttribute.Delay.Time.TimeType != AcwTimeUsage.NotSet);
                            this.IsAttributeDelayOff = (fixtureAttribute.Delay.Time.TimeType == AcwTimeUsage.Off);
                        }
                        
                        // The name is taken once from the selected function. Fade and delay events
                        // do not refresh it.
                        this.AttributeName = fixtureAttribute.SelectedFunction.Name;
                    }
					else
                    {
                        // A null attribute resets every time, flag and the name, and hides the
                        // more-attributes arrow.
                        ResetWheel();
						this.MoreAttributesExist = false;
                    }
					Invalidate();
				}
			}
		}

        private void ResetWheel()
        {
            // These setters also rebuild the display strings, so both read "Global" after a reset.
            AttributeFade = AcwTimeUsage.NotSet;
            AttributeDelay = AcwTimeUsage.NotSet;
            
            AttributeFadeInProgrammer = false;
            AttributeDelayInProgrammer= false;
            
            IsAttributeFadeOff= false;
            IsAttributeDelayOff= false;
            
            AttributeName = string.Empty;
        }


		public bool MoreAttributesExist
		{
			get { return moreAttributesExist; }
			set 
			{
				if(moreAttributesExist != value)
				{
					moreAttributesExist = value;
					Invalidate();
				}
			}
		}

        /// <summary>
        /// Chooses whether the delay box or the fade box gets the outline in Draw.
        /// </summary>
        public bool EditDelay
        {
            get { return editDelay; }
            set
            {
                if (editDelay != value)
                {
                    editDelay = value;
                    Invalidate();
                }
            }
        }

        public bool TimeCodeDisplayMode
        {
            get { return timeCodeDisplayMode; }
            set
            {
                // Only the display strings are rebuilt here. No Invalidate is called, so the new
                // text appears at the next repaint.
                if (timeCodeDisplayMode != value)
                {
                    timeCodeDisplayMode = value;
                    this.AttributeDelayDisplay = GetAcwTimeSpanDisplay(this.AttributeDelay);
                    this.AttributeFadeDisplay = GetAcwTimeSpanDisplay(this.AttributeFade);
                }
            }
        }
        
        /// <summary>
        /// Plain auto-property. Changing it does not repaint.
        /// </summary>
        public string AttributeName { get; set;}
		        
        public AcwTimeSpan AttributeDelay 
        {
            get { return attributeDelay; }
            // No equality guard: every assignment rebuilds the display string, even for an
            // unchanged value.
            set { this.attributeDelay = value;  this.AttributeDelayDisplay = GetAcwTimeSpanDisplay(attributeDelay); }
        }

        private string GetAcwTimeSpanDisplay(AcwTimeSpan attributeTime)
        {
            string timeDisplay = string.Empty;

            // Rate, off and time-code values are formatted with the span's own ToString, passing
            // the negated TimeCodeDisplayMode flag and "s". Global, disabled and unset values all
            // show "Global". Any other time type leaves the string empty.
            switch (attributeTime.TimeType)
            {
                case AcwTimeUsage.FadeRate:
                case AcwTimeUsage.DelayRate:
                case AcwTimeUsage.Off:
                case AcwTimeUsage.TimeCode:
                    timeDisplay = attributeTime.ToString(!this.TimeCodeDisplayMode, "s");
                    break;
                case AcwTimeUsage.GlobalDown:
                case AcwTimeUsage.Disabled:
                case AcwTimeUsage.GlobalUp:
                case AcwTimeUsage.NotSet:
                    timeDisplay = "Global";
                    break;
            }

            return timeDisplay;
        }

        public string AttributeDelayDisplay { get; set; }
        public bool AttributeDelayInProgrammer { get; set; }
        public bool IsAttributeDelayOff { get; set; }

        public AcwTimeSpan AttributeFade 
        {
            get { return attributeFade; }
            set { this.attributeFade = value;  this.AttributeFadeDisplay = GetAcwTimeSpanDisplay(attributeFade); }
        }

        public string AttributeFadeDisplay { get; set; }
        public bool AttributeFadeInProgrammer { get; set; }
        public bool IsAttributeFadeOff { get; set; }

        /// <summary>
        /// Updates the stored fade and flags, then repaints so the box shows the new value.
        /// </summary>
        void fixtureAttribute_FadeChanged(object sender, AttributeTimeEventArgs e)
        {
            OnAttributeFadeChanged(e.Time);
            Invalidate();
        }

        private void OnAttributeFadeChanged(AcwTimeSpan? attributeTime)
        {
            // A null time is ignored, and the previous fade and flags stay as they were.
            if (attributeTime != null)
            {
                this.AttributeFadeInProgrammer = (attributeTime.Value.TimeType != AcwTimeUsage.NotSet);
                this.IsAttributeFadeOff = (attributeTime.Value.TimeType == AcwTimeUsage.Off);

                // When the type is Off, the plain AcwTimeUsage.Off value is stored instead of the
                // incoming span.
                if (this.IsAttributeFadeOff)
                    this.AttributeFade = AcwTimeUsage.Off;
                else
                    this.AttributeFade = attributeTime.Value;
                
            }
        }

        void fixtureAttribute_DelayChanged(object sender, AttributeTimeEventArgs e)
        {
            OnAttributeDelayChanged(e.Time);
            Invalidate();
        }


        /// <summary>
        /// Mirrors OnAttributeFadeChanged for the delay: a null time is ignored and Off is stored
        /// as the plain AcwTimeUsage.Off value.
        /// </summary>
        private void OnAttributeDelayChanged(AcwTimeSpan? attributeTime)
        {
            if (attributeTime != null)
            {
                this.AttributeDelayInProgrammer = (attributeTime.Value.TimeType != AcwTimeUsage.NotSet);
                this.IsAttributeDelayOff = (attributeTime.Value.TimeType == AcwTimeUsage.Off);

                if (this.IsAttributeDelayOff)
                    this.AttributeDelay = AcwTimeUsage.Off;
                else
                    this.AttributeDelay = attributeTime.Value;

            }
        }

        public int ItemLines
        {
            get { return itemLines; }
            set { itemLines = value; }
        }
		#endregion

		#region Drawing
		protected override void OnPaint(PaintEventArgs e)
		{
            Draw(e.Graphics);
		}

        protected override void OnPrint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        public void Draw(Graphics g)
		{
            this.SetGraphicsProperties(g);
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;
			Rectangle nameRect = new Rectangle(0 ,0, Width, Font.Height);
			g.FillRectangle(Brushes.Black, nameRect);
			if(MoreAttributesExist)
			{
				PointF[] ArrowPoints = new PointF[]{
                                                          new PointF(nameRect.Right - 5, nameRect.Top + 1),
                                                          new PointF(nameRect.Right - 5, nameRect.Bottom - 2),
                                                          new PointF(nameRect.Right - 1, nameRect.Top + nameRect.Height/2)};
				g.FillPolygon(Brushes.White, ArrowPoints);

			}


            // timeRect is centred below the header as in the plain attribute control. With Height
            // 55, Font.Height 11 and ItemLines 2, timeRect is (1,22,52,22).
            Rectangle timeOutline = new Rectangle(0, 0, Width - 2, Font.Height * ItemLines);
            Rectangle timeRect = timeOutline;
            timeRect.Offset(1, (Height - nameRect.Height) / 2 - timeOutline.Height / 2 + nameRect.Height);
            g.DrawRectangle(Pens.Black, timeRect);

            // The delay box is shifted up by one box height from the centre box, and the fade box
            // down by one. With the numbers above, delay is (1,0,52,22) and fade is (1,44,52,22).
            Rectangle delayOutline = timeOutline;
            delayOutline.Offset(1, (timeRect.Y - timeRect.Height));
            Rectangle fadeOutline = timeOutline;
            fadeOutline.Offset(1, (timeRect.Y + timeRect.Height));

            // With no fixture attribute, only the header bar, the optional arrow and the centre
            // outline are drawn.
            if (FixtureAttribute != null)
			{
			    g.DrawString(this.AttributeName, Font, Brushes.White, nameRect);
                g.DrawString(this.AttributeName, Font, Brushes.Black, timeRect, sf);

                // Parallel arrays: index 0 is the delay and index 1 is the fade, matched by
                // position to the flags and rectangles.
                string[] attrDisplay = new string[] {"Delay\n" + this.AttributeDelayDisplay, "Fade\n" + this.AttributeFadeDisplay};
                bool[] attrInProgrammer = new bool[] {this.AttributeDelayInProgrammer, this.AttributeFadeInProgrammer};
                Rectangle[] textRects = new Rectangle[] { delayOutline, fadeOutline };
                int desciptionIndex = 0;
                foreach (string desc in attrDisplay)
                {
                    Brush colourToUse = Brushes.Black;
                    // An in-programmer time is shown inverted: a black fill with white text.
                    if (attrInProgrammer[desciptionIndex])
                    {
                        colourToUse = Brushes.White;
                        g.FillRectangle(Brushes.Black, textRects[desciptionIndex]);
                    }
                    g.DrawString(desc, Font, colourToUse, textRects[desciptionIndex], sf);
                    desciptionIndex++;
                }
                // Only the edited time gets an outline: fade by default, delay when EditDelay is
                // set.
                if (!this.EditDelay)
                    g.DrawRectangle(Pens.Black, fadeOutline);
                else
                    g.DrawRectangle(Pens.Black, delayOutline);
                
                
            }

		}
		#endregion

		#region Disposing and Initialization
		protected override void Dispose( bool disposing )
		{
			// Clearing Editor also sets FixtureAttribute to null, which removes the fade and delay
			// subscriptions as well as the wheel-assignment one.
			Editor = null;
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			base.AutoScaleDimensions = new System.Drawing.SizeF(5F, 12F);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Margin = new System.Windows.Forms.Padding(2, 0, 1, 0);
			base.Name = "WheelScroll";
			base.Size = new System.Drawing.Size(54, 55);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
