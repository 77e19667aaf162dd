/*
 * Shows the attribute assigned to one wheel index of the editor's fixture editor. A black header
 * bar holds the attribute name, and a box below holds the name and the caption of its selected
 * function. Layout properties set Editor, AttributeIndex and MoreAttributesExist. Each change to
 * Editor, to the index, or to the wheel assignment fetches the attribute again through
 * SelectedWheelAttribute. The Attribute setter then follows that attribute's selected function and
 * listens to its ValueChanged, so value changes repaint the control. Dispose clears Editor, which
 * removes the editor subscription.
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


namespace Weltezo.Screens.Gdi
{
	[LayoutControlAttribute("AttributeControl")]
	public class WheelAttributeScroll : ScreenControl
	{
		/// <summary>
		/// Created once in the constructor so that the same delegate instance can later be removed
		/// from the previous SelectedItem.
		/// </summary>
		private System.EventHandler rangeChangedCallback;
        private Weltezo.Titan.Controllers.EditorController editor;
		private int attribtueIndex;
		private Controllers.IAttribute attribute;
		private bool moreAttributesExist;
		private Controllers.AttributeFunction selectedItem;


		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Height of the text box in lines of the control's font.
        /// </summary>
        private int itemLines = 2;

		public WheelAttributeScroll()
		{
			rangeChangedCallback = new EventHandler(SelectedItem_ValueChanged);
			InitializeComponent();
		}

		#region Control Properties
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (Properties != null)
            {
                Weltezo.Menus.ActionParameter parameter;
                if (Properties.TryGetValue("Editor", out parameter))
                    this.Editor = parameter.Value as Weltezo.Titan.Controllers.EditorController;


                // Unboxing casts. A value that is not an int here, or not a bool below, throws
                // InvalidCastException.
                if (Properties.TryGetValue("WheelIndex", out parameter))
                    this.AttributeIndex = (int)parameter.Value;

                if (Properties.TryGetValue("MoreAttributesToShow", out parameter))
                    this.MoreAttributesExist = (bool)parameter.Value;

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
                // Setting the same editor again does nothing. Otherwise the handler is removed
                // from the old editor before it is attached to the new one, so at most one
                // subscription exists.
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
            // Without an editor the attribute becomes null, which also clears SelectedItem and
            // MoreAttributesExist.
            Attribute = (Editor != null) ? Editor.FixtureEditor.WheelAttributes.SelectedWheelAttribute(this.AttributeIndex) : null;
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


		
		public Weltezo.Titan.Controllers.IAttribute Attribute
		{
			get { return attribute; }
			set 
			{ 
				// Reference comparison. Reassigning the same attribute does not re-read its
				// selected function.
				if(attribute != value)
				{
					attribute = value;
					if(attribute != null)
					{
						// The selected function is captured at assignment time. It is refreshed
						// only when a different attribute is assigned.
						this.SelectedItem = attribute.SelectedFunction;
					}
					else
					{
						this.SelectedItem = null;
						this.MoreAttributesExist = false;
					}
					Invalidate();
				}
			}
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

		public Weltezo.Titan.Controllers.AttributeFunction SelectedItem
		{
			get { return selectedItem; }
            private set
			{ 
				// Unsubscribes the previous function before switching, so only the current
				// function's value changes trigger a repaint.
				if(selectedItem != null)
					selectedItem.ValueChanged -= rangeChangedCallback;

				selectedItem = value;
				if(selectedItem != null)
					selectedItem.ValueChanged += rangeChangedCallback;
			}
		}

		void SelectedItem_ValueChanged(object sender, EventArgs e)
		{
			Invalidate();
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
			Rectangle rect = new Rectangle(0,0, Width, Font.Height);
			g.FillRectangle(Brushes.Black, rect);
			if(MoreAttributesExist)
			{
				// Small right-pointing triangle at the header's right edge. With Width 54 and
				// Font.Height 11, its points are (49,1), (49,9) and (53,5).
				PointF[] ArrowPoints = new PointF[]{
														  new PointF(rect.Right - 5, rect.Top + 1),
														  new PointF(rect.Right - 5 , rect.Bottom - 2),
														  new PointF(rect.Right - 1, rect.Top + rect.Height/2)};
				g.FillPolygon(Brushes.White, ArrowPoints);

			}

            Rectangle outline = new Rectangle(0, 0, Width -2, Font.Height * ItemLines);
            Rectangle textRect = new Rectangle(0, 0, Width - 2, Font.Height * ItemLines);
            // Centres the box in the area below the header. With Height 55, Font.Height 11 and
            // ItemLines 2, the box is 22 high and its offset is (55-11)/2 - 11 + 11 = 22, so it
            // spans y 22 to 44, centred on 33, the middle of 11 to 55.
            textRect.Offset(1, (Height - rect.Height ) / 2 - outline.Height / 2 + rect.Height);
            
            g.DrawRectangle(Pens.Black, textRect);

            Titan.Controllers.IAttribute attr = Attribute;
			if(attr != null)
			{
				// White name on the black header bar drawn above.
				g.DrawString(attr.Name, Font, Brushes.White, rect);
				if(SelectedItem != null)
				{
					// Two centred lines in the box: the attribute name, then the caption of the
					// attribute's current SelectedFunction.
					string attrDisplay = attr.Name + "\n" + attr.SelectedFunction.GetCaption(false);
					g.DrawString(attrDisplay , Font, Brushes.Black, textRect, sf);
				}        
			}

            // The outline is drawn again after the text so it stays on top of anything the text
            // covered.
            g.DrawRectangle(Pens.Black, textRect);
		}
		#endregion

		#region Disposing and Initialization
		protected override void Dispose( bool disposing )
		{
			// Clearing Editor runs on both dispose paths. It removes the wheel-assignment
			// subscription and, through Attribute becoming null, the ValueChanged subscription.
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
