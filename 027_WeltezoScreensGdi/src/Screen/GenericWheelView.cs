/*
 * Draws a small wheel screen: a black title bar, a block of info text, and two outlined boxes
 * along the bottom, one for each of wheels 0 and 1. Each box shows a caption over a value. The
 * text comes from the layout Properties, either from direct keys such as "Wheel0.Caption" and
 * "Wheel1.Value" or from an IWheelViewParameters object stored under "Parameters". Direct keys
 * win, and fixed placeholder strings appear when neither source supplies text. OnPropertiesChanged
 * moves the ValueChanged subscriptions to the current parameter object, so a changed wheel value
 * repaints the control. Draw derives every rectangle from Width, Height, the font height and
 * ItemLines.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Weltezo.Titan.Controllers;
using Weltezo.Menus;
using Weltezo.Screens.Framework;

using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;

namespace Weltezo.Screens.Gdi.Screen
{
	[LayoutControl("GenericWheelViewGdi")]
	public class GenericWheelView : ScreenControl
	{
        /// <summary>
        /// Remembered so its wheel properties can be unsubscribed from when the parameters are
        /// replaced or removed.
        /// </summary>
        private IWheelViewParameters wheelViewParameters;

		public GenericWheelView()
		{
			InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Direct string properties take precedence over parameters.Title; the cast requires a
        /// string, so another value type throws. When neither source applies, a visible placeholder
        /// is returned.
        /// </summary>
        public string Title
        {
            get
            {
                ActionParameter property;

                if ( Properties.TryGetValue("Info", out property) )
                {    
                    return (string)property.Value;
                }
                if ( Properties.TryGetValue("Parameters", out property) )
                { 
                    var parameters = property.Value as IWheelViewParameters;
                    if ( parameters != null )
                    {
                        return parameters.Title;
                    }
                }
                return "No Title Property";
            }
        }

        /// <summary>
        /// Same lookup order as Title but takes parameters.Info from the parameter object; the
        /// result fills the area between the title and the wheel boxes.
        /// </summary>
        private string InfoText
        {
            get
            {
                ActionParameter property;

                if (Properties.TryGetValue("Info", out property))
                {
                    return (string)property.Value;
                }
                if (Properties.TryGetValue("Parameters", out property))
                {
                    var parameters = property.Value as IWheelViewParameters;
                    if (parameters != null)
                    {
                        return parameters.Info;
                    }
                }
                return "No Info Property";
            }
        }

        /// <summary>
        /// Caption and value are resolved independently, so a direct "Wheel0.Caption" can be paired
        /// with a value from Parameters. Caption "Speed" with value "50" gives "Speed\n50", which
        /// fills two lines of the box. When Parameters holds a parameter object without wheel 0,
        /// the result is empty and the box stays blank; when no usable parameters exist, a
        /// placeholder caption is shown.
        /// </summary>
        private string WheelAText
        {
            get
            {
                ActionParameter property;

                if ( Properties.TryGetValue("Wheel0.Caption", out property) )
                {
                    return (string)property.Value + "\n" + WheelAValue;
                }

                string result = string.Empty;
                if ( Properties.TryGetValue("Parameters", out property) )
                {
                    var parameters = property.Value as IWheelViewParameters;
                    if ( parameters != null )
                    {
                        MenuProperty wheelInfo;
                        if ( parameters.WheelValues.TryGetValue(0, out wheelInfo) )
                        {
                            result = wheelInfo.DisplayName + "\n" + WheelAValue;
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }
                if (string.IsNullOrEmpty(result))
                {
                    return "No Wheel0.Caption\n" + WheelAValue;
                }
                return result;
            }
        }

        /// <summary>
        /// Falls back to the wheel-0 MenuProperty's ToString(); if that yields an empty string, the
        /// placeholder is shown instead.
        /// </summary>
        private string WheelAValue
        {
            get
            {
                ActionParameter property;

                if (Properties.TryGetValue("Wheel0.Value", out property))
                {
                    return (string)property.Value;
                }

                string result = string.Empty;
                if (Properties.TryGetValue("Parameters", out property))
                {
                    var parameters = property.Value as IWheelViewParameters;
                    MenuProperty wheelInfo;
                    if (parameters != null && parameters.WheelValues.TryGetValue(0, out wheelInfo))
                    {
                        result = wheelInfo.ToString();
                    }
                }
                if (string.IsNullOrEmpty(result))
                {
                    return "No Wheel0.Value";
                }
                return result;
            }
        }

        /// <summary>
        /// Same rules as WheelAText, applied to wheel index 1 and the "Wheel1.*" keys.
        /// </summary>
        private string WheelBText
        {
            get
            {
                ActionParameter property;

                if (Properties.TryGetValue("Wheel1.Caption", out property))
                {
                    return (string)property.Value + "\n" + WheelBValue;
                }

                string result = string.Empty;
                if (Properties.TryGetValue("Parameters", out property))
                {
                    var parameters = property.Value as IWheelViewParameters;
                    if (parameters != null)
                    {
                        MenuProperty wheelInfo;
                        if (parameters.WheelValues.TryGetValue(1, out wheelInfo))
                        {
                            result = wheelInfo.DisplayName + "\n" + WheelBValue;
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }
                if (string.IsNullOrEmpty(result))
                {
                    return "No Wheel1.Caption\n" + WheelBValue;
                }
                return result;
            }
        }

        /// <summary>
        /// Same rules as WheelAValue for wheel index 1.
        /// </summary>
        private string WheelBValue
        {
            get
            {
                ActionParameter property;

                if (Properties.TryGetValue("Wheel1.Value", out property))
                {
                    return (string)property.Value;
                }

                string result = string.Empty;
                if (Properties.TryGetValue("Parameters", out property))
                {
                    var parameters = property.Value as IWheelViewParameters;
                    MenuProperty wheelInfo;
                    if (parameters != null && parameters.WheelValues.TryGetValue(1, out wheelInfo))
                    {
                        result = wheelInfo.ToString();
                    }
                }
                if (string.IsNullOrEmpty(result))
                {
                    return "No Wheel1.Value";
                }
                return result;
            }
        }
        
		/// <summary>
		/// A missing "Parameters" key sets the parameters to null, which drops every subscription.
		/// The repaint runs even when Properties is null.
		/// </summary>
		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			if ( Properties != null )
			{
				ActionParameter value;
				if ( Properties.TryGetValue("Parameters", out value) )
				{
					WheelViewParameters = value.Value as IWheelViewParameters;
				}
                else
                {
                    WheelViewParameters = null;
                }
			}

            Invalidate();
		}

        /// <summary>
        /// Handlers are removed from the old object's wheel properties before the swap; otherwise
        /// the old properties would keep invoking this control. Only properties in WheelValues at
        /// the moment of assignment are subscribed.
        /// </summary>
        private IWheelViewParameters WheelViewParameters
        {
            set
            {
                if ( wheelViewParameters != value )
                {
                    if ( wheelViewParameters != null )
                    {
                        foreach ( MenuProperty menuProperty in this.wheelViewParameters.WheelValues.Values )
                        {
                            menuProperty.ValueChanged -= OnWheelViewParameterValueValueChanged;
                        }
                    }
                    wheelViewParameters = value;
                    if ( wheelViewParameters != null )
                    {
                        foreach ( MenuProperty menuProperty in this.wheelViewParameters.WheelValues.Values )
                        {
                            menuProperty.ValueChanged += OnWheelViewParameterValueValueChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only schedules a repaint; Draw re-reads all text from Properties and parameters.
        /// </summary>
        private void OnWheelViewParameterValueValueChanged(object sender, EventArgs e)
        {
            Invalidate();
       }
		#endregion 

        #region Rendering

        protected override void OnPaint(PaintEventArgs e)
        {
            this.Draw(e.Graphics);
        }

        /// <summary>
        /// Printing shares the same rendering as on-screen painting.
        /// </summary>
        protected override void OnPrint(PaintEventArgs e)
        {
            this.Draw(e.Graphics);
        }


        /// <summary>
        /// Number of font lines in each wheel box; the default of 2 fits a caption line plus a
        /// value line.
        /// </summary>
        public int ItemLines
        {
            get { return itemLines; } 
            set { itemLines = value; }
        }

        private Rectangle ItemArea
        {
            // Half the width minus a pixel each, times the line count. At Width 94 and a font
            // height of 11, this gives a 46 by 22 box.
            get { return new Rectangle(0, 0, (Width - 2) / 2, this.Font.Height * ItemLines); }
        }

        /// <summary>
        /// Continuing the example with Height 74 and a font height of 11: wheel A is shrunk by one
        /// pixel on each side to x 1 and width 44, and sits at y 74 - 22 - 1 = 51. Wheel B starts
        /// at x 47 and is 46 wide, ending inside the 94-pixel width. The info area runs from y 11
        /// down to 51, so it is 40 pixels high.
        /// </summary>
        public void Draw(Graphics g)
        {
            this.SetGraphicsProperties(g);
            var centredFormat = new StringFormat();
            centredFormat.Alignment = StringAlignment.Center;
            centredFormat.LineAlignment = StringAlignment.Center;

            Rectangle itemArea = ItemArea;

            Rectangle titleArea = new Rectangle(0, 0, Width, this.Font.Height);
            Rectangle wheelAArea = Rectangle.Inflate(itemArea, -1, 0);

            wheelAArea.Offset(0, Height - wheelAArea.Height - 1);
            Rectangle wheelBArea = Rectangle.Inflate(itemArea, 0, 0);
            wheelBArea.Offset(Width / 2, Height - wheelBArea.Height - 1);
            Rectangle infoBArea = new Rectangle(0, titleArea.Height, Width, (wheelAArea.Y - titleArea.Height));


            int wheelAValueIndex = 0;
            bool wheelBValueIndex = false;

            // The title row is filled black so the white title text is readable against it.
            g.FillRectangle(Brushes.Black, titleArea);
            g.DrawString(Title, this.Font, Brushes.White, titleArea);
            g.DrawString(InfoText, this.Font, Brushes.Black, infoBArea);

            // Each box is outlined before its text is drawn inside the same rectangle.
            g.DrawRectangle(Pens.Black, wheelAArea);
            if (wheelAValueIndex == 0)
                g.DrawString(WheelAText, this.Font, Brushes.Black, wheelAArea);
            else
                g.DrawString(WheelAText, this.Font, Brushes.White, wheelAArea);
            g.DrawRectangle(Pens.Black, wheelBArea);

            if (wheelBValueIndex)
                g.DrawString(WheelBText, this.Font, Brushes.White, wheelBArea);
            else
                g.DrawString(WheelBText, this.Font, Brushes.Black, wheelBArea);
        }

        #endregion

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion


        #region Windows Form Designer
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // GenericWheelView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Arial", 6.75F);
            this.FontFamily = "Arial";
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "GenericWheelView";
            this.Size = new System.Drawing.Size(94, 74);
            this.ResumeLayout(false);

		}
        #endregion

        /// <summary>
        /// Backs ItemLines; changing it resizes both wheel boxes and the info area on the next
        /// paint.
        /// </summary>
        private int itemLines = 2;
    }
}
