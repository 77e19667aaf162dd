/*
 * Draws the shape editor's panel: a title bar, a block of text listing the running shape's speed,
 * tempo, size, phase, spread, phase offset, direction, beats and cycles, and two boxes at the
 * bottom showing the parameters assigned to wheel A and wheel B on the current wheel page. Every
 * value is read on demand from the Properties bag by key, with a fixed default when the key is
 * absent, and OnPropertiesChanged only repaints. Draw also highlights a wheel box in black when
 * its parameter is flagged in PropertiesInProgrammer or OffProperties, and shows OFF in place of
 * the value for the latter.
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
	[LayoutControl("ShapeWheelView")]
	public class ShapeView : ScreenControl
	{
		private IContainer components;

		// Title
		private string title = "Shape";

		public ShapeView()
		{
			InitializeComponent();
		}
		
		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		/// <summary>
		/// With no shape running the whole block collapses to one line. Otherwise size is stored as
		/// a fraction and shown as a percentage, so ShapeSize 0.25 prints "Size = 25.0%", and the
		/// plural s is dropped only when ShapeSpread is exactly 1.
		/// </summary>
		private string InfoText
        {
			get 
			{
                if (NoShape) return "No shapes running";

                return String.Format("Speed = {0:0.0}s\n"
							        + "Tempo = {1:0.0} BPM\n"
							        + "Size = {2:0.0}%\n"
							        + "Phase = {3:0.00}°\n"
							        + "Spread = {4:0} Fixture{5}\n"
							        + "Phase Offset = {6:0.0}°\n"
							        + "Direction = {7}\n"
							        + "Beats = {8}\n"
							        + "Cycles = {9}", ShapeSpeed, ShapeBpmSpeed, ShapeSize * 100f, ShapePhase, ShapeSpread, ShapeSpread == 1f ? "" : "s", ShapePhaseOffset, ShapeReversed ? "Backwards" : "Forwards", BeatCount, Cycles);
                }
		}

		/// <summary>
		/// Asks ShapeEditor which parameter the first wheel (index 0; wheel B passes 1) carries on
		/// the current page, then formats that parameter's value.
		/// </summary>
		private string WheelAText
		{
			get 
            {
                return ParameterText(ShapeEditor.GetWheelParameter(CurrentWheelPage, 0, 2));
			}
		}

		private string WheelBText
		{
			get 
            {
                return ParameterText(ShapeEditor.GetWheelParameter(CurrentWheelPage, 1, 2));
            }
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			Invalidate();
		}

		/// <summary>
		/// A missing key counts as no shape, so a view that has received no properties shows "No
		/// shapes running" and blank wheel values.
		/// </summary>
		public bool NoShape
		{
			get 
			{ 
				ActionParameter param;

				if (!Properties.TryGetValue("NoShape", out param))
					return true;
					
				return (bool)param.Value; 
			}
		}
        
        /// <summary>
        /// Defaults to the enum's zero value when the key is missing; a stored value must unbox to
        /// ShapeEditor.ShapeParameters.
        /// </summary>
        public ShapeEditor.ShapeParameters CurrentWheelPage
		{
			get 
			{ 
				ActionParameter param;

				if (Properties.TryGetValue("CurrentWheelPage", out param))
					return (ShapeEditor.ShapeParameters)param.Value; 
					
				return 0; 
			}
		}

        /// <summary>
        /// Numeric getters like this one go through Convert.ToSingle, so the stored value may be
        /// any convertible type, and they fall back to 0 when the key is absent.
        /// </summary>
        public float ShapeSize
		{
			get 
			{ 
				ActionParameter param;

				if (Properties.TryGetValue("ShapeSize", out param))
                   return Convert.ToSingle(param.Value); 
					
				return 0; 
			}
		}

        public float ShapeSpeed
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("ShapeSpeed", out param))
                    return Convert.ToSingle(param.Value);

                return 0;
            }
        }

        public float ShapeBpmSpeed
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("ShapeBpmSpeed", out param))
                    return Convert.ToSingle(param.Value);

                return 0;
            }
        }

        /// <summary>
        /// Read from the SpeedUnitCaption key, with seconds as the default; ParameterText uses it
        /// to choose between the BPM and seconds forms of the speed.
        /// </summary>
        TempoUnitsSettings TempoUnits
    {
        get
        {
            ActionParameter param;

            if (Properties.TryGetValue("SpeedUnitCaption", out param))
                return (TempoUnitsSettings)param.Value;

            return TempoUnitsSettings.Seconds;
        }
    }

        public float ShapePhase
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("ShapePhase", out param))
                    return Convert.ToSingle(param.Value);

                return 0;
            }
        }

        public float ShapePhaseOffset
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("ShapePhaseOffset", out param))
                    return Convert.ToSingle(param.Value);

                return 0;
            }
        }

        public float ShapeSpread
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("ShapeSpread", out param))
                    return Convert.ToSingle(param.Value);

                return 0;
            }
        }

        /// <summary>
        /// A string value, or no value at all, is treated as unlimited cycles and returns positive
        /// infinity; any other value is unboxed as a double.
        /// </summary>
        public double Cycles
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("Cycles", out param))
                {
                    if (param.Value is string)
                        return Double.PositiveInfinity;

                    return (double)param.Value;
                }

                return Double.PositiveInfinity;
            }
        }
        
        /// <summary>
        /// Builds an AcwBeatCount from the stored double, or from AcwBeatCountSource.Seconds when
        /// the key is missing.
        /// </summary>
        public AcwBeatCount BeatCount
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("BeatCount", out param))
                    return new AcwBeatCount((double)param.Value);

                return new AcwBeatCount(AcwBeatCountSource.Seconds);
            }
        }

        public bool ShapeReversed
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("ShapeReversed", out param))
                    return (bool)param.Value;

                return false;
            }
        }
    
        /// <summary>
        /// A bit mask of AcwShapeTaggedProperty flags stored as an int; Draw tests each wheel's
        /// property against it and against OffProperties.
        /// </summary>
        public int PropertiesInProgrammer
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("PropertiesInProgrammer", out param))
                    return (int)param.Value;

                return 0;
            }
        }

        public int OffProperties
        {
            get
            {
                ActionParameter param;

                if (Properties.TryGetValue("OffProperties", out param))
                    return (int)param.Value;

                return 0;
            }
        }

		/// <summary>
		/// Returns the parameter's enum name on the first line and its formatted value on the
		/// second; for example, Size with ShapeSize 0.5 gives "Size" over "50.0%". With no shape
		/// running only the name is shown.
		/// </summary>
		private string ParameterText(ShapeEditor.ShapeParameters parameter)
        {
            // For scroll parameter, return empty string
            if (parameter == ShapeEditor.ShapeParameters.Scroll) return "";

            string text = "";

            if( !NoShape )
                switch (parameter)
                {
                    case ShapeEditor.ShapeParameters.Size:
                        text = String.Format("{0:0.0}%", ShapeSize * 100f);
                        break;

                    case ShapeEditor.ShapeParameters.Speed:
                        // Any TempoUnits value other than BPM falls back to the seconds form.
                        switch( TempoUnits )
                        {
                            case TempoUnitsSettings.BPM:
                                text = String.Format("{0:0.0} BPM", ShapeBpmSpeed);
                                break;

                            case TempoUnitsSettings.Seconds:
                                text = String.Format("{0:0.0}s", ShapeSpeed);
                                break;

                            default:
                                text = String.Format("{0:0.0}s", ShapeSpeed);
                                break;
                        }
                        break;

                    case ShapeEditor.ShapeParameters.Phase:
                        text = String.Format("{0:0.00}°", ShapePhase);
                        break;

                    case ShapeEditor.ShapeParameters.Spread:
                        // Same plural rule as InfoText: 1 gives "1 Fixture" and 3 gives "3
                        // Fixtures".
                        text = String.Format("{0:0} Fixture{1}", ShapeSpread, ShapeSpread == 1f ? "" : "s");
                        break;

                    case ShapeEditor.ShapeParameters.PhaseOffset:
                        text = String.Format("{0:0.0}°", ShapePhaseOffset);
                        break;

                    case ShapeEditor.ShapeParameters.BeatCount:
                        text = String.Format("{0}", BeatCount);
                        break;

                    case ShapeEditor.ShapeParameters.Cycles:
                        text = String.Format("{0}", Cycles);
                        break;
                }
            
            return String.Format("{0}\n{1}", parameter.ToString(), text);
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
            // Wheel A is narrowed by one pixel per side, and both boxes are moved to the bottom
            // edge one pixel up, with wheel B starting at the horizontal midpoint.
            Rectangle wheelA = Rectangle.Inflate(itemArea, -1, 0);
            wheelA.Offset(0, Height - wheelA.Height - 1);
            Rectangle wheelB = Rectangle.Inflate(itemArea, 0, 0);
            wheelB.Offset(Width / 2, Height - wheelB.Height - 1);

            Rectangle info = new Rectangle(0, title.Height, Width, wheelA.Y - title.Height);


            // The InProgrammer flags switch a wheel to white-on-black text, and the OverrideOff
            // flags further replace its value with a centred OFF.
            bool wheelAInProgrammer = false;
            bool wheelBInProgrammer = false;
            bool wheelAOverrideOff = false;
            bool wheelBOverrideOff = false;

            // Check the override states of the controls
            if (PropertiesInProgrammer != 0)
            {
                // Only reached when some property is in the programmer, so the off state is not
                // examined at all when PropertiesInProgrammer is 0. Each wheel's parameter is
                // mapped to its tagged-property flag, and parameters that map to None are never
                // highlighted.
                AcwShapeTaggedProperty wheelATP = ShapeEditor.ShapeParameterToTaggedProperty(ShapeEditor.GetWheelParameter(CurrentWheelPage, 0, 2));
                AcwShapeTaggedProperty wheelBTP = ShapeEditor.ShapeParameterToTaggedProperty(ShapeEditor.GetWheelParameter(CurrentWheelPage, 1, 2));

                if (wheelATP != AcwShapeTaggedProperty.None)
                {
                    wheelAOverrideOff = ((AcwShapeTaggedProperty)OffProperties).HasFlag(wheelATP);

                    // A wheel is highlighted when its flag is set in either mask. The black fill
                    // is painted before the title, text and outline, so those are drawn on top of
                    // it.
                    if (wheelAOverrideOff || ((AcwShapeTaggedProperty)PropertiesInProgrammer).HasFlag(wheelATP))
                    {
                        g.FillRectangle(Brushes.Black, wheelA);
                        wheelAInProgrammer = true;
                    }
                }

                if (wheelBTP != AcwShapeTaggedProperty.None)
                {
                    wheelBOverrideOff = ((AcwShapeTaggedProperty)OffProperties).HasFlag(wheelBTP);

                    if (wheelBOverrideOff || ((AcwShapeTaggedProperty)PropertiesInProgrammer).HasFlag(wheelBTP))
                    {
                        g.FillRectangle(Brushes.Black, wheelB);
                        wheelBInProgrammer = true;
                    }
                }
            }

            // Background etc.
            g.FillRectangle(Brushes.Black, title);

            // The title is drawn white on the black bar, and the info text goes in black below it.
            g.DrawString(Title, Font, Brushes.White, (RectangleF)title);
            g.DrawString(InfoText, Font, Brushes.Black, (RectangleF)info);
            
            g.DrawRectangle(Pens.Black, wheelA);
            // Highlighted wheels need white text to stay readable on the black fill; only the OFF
            // label uses the centred StringFormat.
            if (wheelAInProgrammer)
            {
                if (wheelAOverrideOff)
                {
                    g.DrawString("OFF", Font, Brushes.White, (RectangleF)wheelA, sf);
                }
                else
                {
                    g.DrawString(WheelAText, Font, Brushes.White, (RectangleF)wheelA);
                }
                
            }
            else
            {
                g.DrawString(WheelAText, Font, Brushes.Black, (RectangleF)wheelA);
            }

            g.DrawRectangle(Pens.Black, wheelB);
            if (wheelBInProgrammer)
            {
                if (wheelBOverrideOff)
                {
                    g.DrawString("OFF", Font, Brushes.White, (RectangleF)wheelB, sf);
                }
                else
                {
                    g.DrawString(WheelBText, Font, Brushes.White, (RectangleF)wheelB);
                }
                
            }
            else
            {
                g.DrawString(WheelBText, Font, Brushes.Black, (RectangleF)wheelB);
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

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ShapeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 12F);
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "ShapeView";
            this.Size = new System.Drawing.Size(94, 74);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
