/*
 * Draws a small two-wheel panel for a fixture exchange: a black title bar and an info area that
 * both show the selected function's name, and two boxes along the bottom that show the destination
 * range values for wheel A and wheel B. The exchange controller arrives through the Properties bag
 * in OnPropertiesChanged. Assigning it moves the RangeChanged and FunctionChanged subscriptions to
 * the new controller. Each of those events replaces contextFunction with the mapping it carries,
 * and Draw and ParameterText pick their text by testing that mapping's runtime type.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using System.ComponentModel;
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Framework;
using Weltezo.Menus;
using Weltezo.Acw.Titan;


namespace Weltezo.Screens.Gdi.Screen
{
	[LayoutControl("ExchangeMappingWheelView")]
	public class ExchangeMappingWheelView : ScreenControl
	{
		private IContainer components;

		/// <summary>
		/// Starts as a plain AcwFunctionMappingBase, so until a controller event arrives neither
		/// type test in ParameterText or Draw matches and every label is blank.
		/// </summary>
		AcwFunctionMappingBase contextFunction = new AcwFunctionMappingBase();
		private FixtureExchangeController exchangeController;

		public ExchangeMappingWheelView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The setter does nothing when the same controller is assigned again, and it unsubscribes
		/// from the old controller before subscribing to the new one, so handlers are never
		/// attached twice and a replaced controller stops updating this view.
		/// </summary>
		public FixtureExchangeController ExchangeController
		{
			get
			{
				return exchangeController;
			}

			set
			{
				if (exchangeController != value)
				{
					if (exchangeController != null)
					{
						exchangeController.RangeChanged -= OnRangeChanged;
						exchangeController.FunctionChanged -= OnFunctionChanged;
					}

					exchangeController = value;

					if (exchangeController != null)
					{
						exchangeController.RangeChanged += OnRangeChanged; 
						exchangeController.FunctionChanged += OnFunctionChanged;
					}
				}
			}
		}

		private string WheelAText
		{
			get
			{
				return ParameterText(true);
			}
		}

		private string WheelBText
		{
			get
			{
				return ParameterText(false);
			}
		}

		/// <summary>
		/// Both controller events store the mapping they carry, and the next Draw reads it for the
		/// name and range text.
		/// </summary>
		void OnRangeChanged(object sender, Weltezo.Titan.Controllers.Handles.EventArgs<AcwFunctionMappingBase> e)
		{
			contextFunction = e.Data;
			OnPropertyChanged("contextFunction");
		}

		void OnFunctionChanged(object sender, Weltezo.Titan.Controllers.Handles.EventArgs<AcwFunctionMappingBase> e)
		{
			contextFunction = e.Data;
			OnPropertyChanged("contextFunction");
		}

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (Properties.ContainsKey("ExchangeController"))
            {
                // The as cast yields null for a value of any other type, which detaches the
                // current controller through the setter.
                ExchangeController = Properties["ExchangeController"].Value as FixtureExchangeController;
            }

            Invalidate();
        }

		/// <summary>
		/// minRange picks the wheel: true for wheel A and false for wheel B. A full
		/// AcwFunctionMapping gives both wheels text; for example, DestRangeMin 10 shows "Min
		/// Range" over "10%". Because of the order of the type tests, the AcwFunctionMapping branch
		/// wins for any object that passes it.
		/// </summary>
		private string ParameterText(bool minRange)
		{
			if (contextFunction is AcwFunctionMapping)
			{
				AcwFunctionMapping detail = contextFunction as AcwFunctionMapping;

				if (minRange)
				{
					String text = detail.DestRangeMin.ToString() + "%";
					return String.Format("Min Range\n{0}", text);
				}
				else
				{
					String text = detail.DestRangeMax.ToString() + "%";
					return String.Format("Max Range\n{0}", text);
				}
			}
			else if (contextFunction is AcwSpecificRangeFunctionMapping && minRange)
			{
				 // A specific-range mapping carries a single value, so only wheel A shows it and
				 // wheel B falls through to the empty string.
				 string text = (contextFunction as AcwSpecificRangeFunctionMapping).DestRange.ToString() + "%";
				 return String.Format("Range\n{0}", text);
			}

			return String.Empty;
		}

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

        /// <summary>
        /// Each wheel box takes half the width, less a two-pixel gap, and ItemLines text lines of
        /// height; at the designer width of 94 that is 46 pixels wide.
        /// </summary>
        private Rectangle ItemArea
        {
            get{ return new Rectangle(0, 0, (Width - 2) / 2, Font.Height * ItemLines); }
        }

        public void Draw(Graphics g)
        {
            SetGraphicsProperties(g);

            StringFormat sf  = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            Rectangle itemArea = ItemArea;

            Rectangle title = new Rectangle(0, 0, Width, Font.Height);
            Rectangle wheelA = Rectangle.Inflate(itemArea, -1, 0);
            // Moves the box to the bottom edge, one pixel up so its lower border stays inside the
            // control. Wheel A is also narrowed by one pixel per side, so at width 94 it spans X 1
            // to 45, while wheel B starts at X 47.
            wheelA.Offset(0, Height - wheelA.Height - 1);
            Rectangle wheelB = Rectangle.Inflate(itemArea, 0, 0);
            wheelB.Offset(Width / 2, Height - wheelB.Height - 1);

            // The info area fills the space between the title bar and the top of the wheel boxes.
            Rectangle info = new Rectangle(0, title.Height, Width, wheelA.Y - title.Height);


            // Background etc.
            g.FillRectangle(Brushes.Black, title);
            
           // The name is drawn twice, white in the black title bar and black in the info area
           // below it; with no recognised mapping both get an empty string.
           if (contextFunction is AcwFunctionMapping)
		   {
				AcwFunctionMapping detail = contextFunction as AcwFunctionMapping;
				g.DrawString(ExchangeController.SelectedFunctionName, Font, Brushes.White, (RectangleF)title);
				g.DrawString(ExchangeController.SelectedFunctionName, Font, Brushes.Black, (RectangleF)info);
		   }
		   else if (contextFunction is AcwSpecificRangeFunctionMapping)
		   {
				 AcwSpecificRangeFunctionMapping detail = contextFunction as AcwSpecificRangeFunctionMapping;
				 g.DrawString(detail.DestName, Font, Brushes.White, (RectangleF)title);
				 g.DrawString(detail.DestName, Font, Brushes.Black, (RectangleF)info);
		   }
		   else
		   {
			    g.DrawString(String.Empty, Font, Brushes.White, (RectangleF)title);
			    g.DrawString(String.Empty, Font, Brushes.Black, (RectangleF)info);
		   }
			
            g.DrawRectangle(Pens.Black, wheelA);
            g.DrawString(WheelAText, Font, Brushes.Black, (RectangleF)wheelA);

            g.DrawRectangle(Pens.Black, wheelB);
            g.DrawString(WheelBText, Font, Brushes.Black, (RectangleF)wheelB);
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

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ExchangeMappingWheelView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Font = new System.Drawing.Font("Arial", 6.75F);
            this.FontFamily = "Arial";
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "ExchangeMappingWheelView";
            this.Size = new System.Drawing.Size(94, 74);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
