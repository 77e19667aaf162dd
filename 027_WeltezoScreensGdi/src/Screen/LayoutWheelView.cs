/*
 * Draws a small white layout screen: a black title bar, an info block with position, angle and
 * cell scale, and two bordered boxes along the bottom for the selected parameter and the one after
 * it. Every value is read by name from the inherited Properties dictionary, with a default when
 * the key is absent. A property change invalidates the control, and both painting and printing go
 * through Draw, which derives all areas from the current size and font.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using Weltezo.Menus;
using Weltezo.Screens.Framework;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;

using static Weltezo.Titan.Controllers.GroupEditor;


namespace Weltezo.Screens.Gdi.Screen
{
	[LayoutControl("LayoutWheelView")]
	public class LayoutWheelView : ScreenControl
	{
		private IContainer components;

		private string title = "Layout";
		/// <summary>
		/// Read by ItemArea to size both bottom boxes, so it must be set before painting to take
		/// effect.
		/// </summary>
		private int itemLines = 2;



		public LayoutWheelView()
		{
			InitializeComponent();
		}

		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		string InfoText
		{
			get
			{
				return string.Format(
					"Position X = {0:0}\nPosition Y = {1:0}\nAngle = {2:0.0}°\nCell Scale = {3:0.0}%",
					 this.PositionX, this.PositionY, this.Angle, this.CellScale * 100
					);
			}
		}

		string WheelAText
		{
			get // Wheel A shows the currently selected WHEEL.
			{
				// Each wheel text has the parameter name on one line and its formatted value on
				// the next.
				return this.ParameterText(this.SelectedParameter);
			}
		}

		string WheelBText
		{
			get // WHEEL B shows the paramter that would be affected if the WHEEL were changed.
			{
				// This relies on enum arithmetic, so if the next value is none of the five cases
				// in ParameterText, this box shows an empty string.
				return this.ParameterText(this.SelectedParameter + 1);
			}
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			// Forces a repaint so the boxes pick up new values at once.
			this.Invalidate();
		}

		public LayoutParameters SelectedParameter
		{
			get
			{
				// Each stored value must be boxed as the exact type cast here, or the unboxing
				// cast throws.
				if (Properties.TryGetValue("SelectedParameter", out ActionParameter ap))
				{
					return (LayoutParameters)ap.Value;
				}

				return LayoutParameters.PositionX;
			}
		}

		public float PositionX
		{
			get
			{
				if (Properties.TryGetValue("PositionX", out ActionParameter ap))
				{
					return (Single)ap.Value;
				}

				return 0;
			}
		}

		public float PositionY
		{
			get
			{
				if (Properties.TryGetValue("PositionY", out ActionParameter ap))
				{
					return (Single)ap.Value;
				}

				return 0;
			}
		}

		public float Angle
		{
			get
			{
				if (Properties.TryGetValue("Angle", out ActionParameter ap))
				{
					return (Single)ap.Value;
				}

				return 0;
			}
		}

		public float Rotation
		{
			get
			{
				if (Properties.TryGetValue("Rotation", out ActionParameter ap))
				{
					return (Single)ap.Value;
				}

				return 0;
			}
		}

		public float CellScale
		{
			get
			{
				if (Properties.TryGetValue("CellScale", out ActionParameter ap))
				{
					return (Single)ap.Value;
				}

				// The default is 1 rather than 0, so an unset scale reads as 100.0%.
				return 1;
			}
		}

		string ParameterText(LayoutParameters parameter)
		{
			string value = "";

			switch (parameter)
			{
				case LayoutParameters.PositionX:
					value = string.Format("{0:0}", this.PositionX);
					break;

				case LayoutParameters.PositionY:
					value = string.Format("{0:0}", this.PositionY);
					break;

				case LayoutParameters.Angle:
					value = string.Format("{0:0.0}°", this.Angle);
					break;

				case LayoutParameters.Rotation:
					value = string.Format("{0:0.0}°", this.Rotation);
					break;

				case LayoutParameters.CellScale:
					// The scale is a fraction, so 1.25 gives "CellScale\n125.0%".
					value = string.Format("{0:0.0}%", this.CellScale * 100);
					break;

				default:
					return String.Empty;
			}

			// The enum's name becomes the first line, e.g. "Angle\n12.5°".
			return string.Format("{0}\n{1}", parameter, value);
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			// Painting and printing share Draw so both produce the same picture.
			this.Draw(e.Graphics);
		}

		protected override void OnPrint(PaintEventArgs e)
		{
			this.Draw(e.Graphics);
		}

		//--------------------------------------------------------------------------------
		// Parameters.

		/// <summary>
		/// How many lines are used for the current and selected values.
		/// </summary>
		public int ItemLines { get { return itemLines; } set { itemLines = value; } }

		//--------------------------------------------------------------------------------
		// Areas.

		/// <summary>
		/// Returns the preferred area for the item values.
		/// </summary>
		private Rectangle ItemArea
		{
			// With the default width of 94 this is (94 - 2) / 2 = 46 pixels wide, and ItemLines
			// font lines tall.
			get { return new Rectangle(0, 0, (base.Width - 2) / 2, Font.Height * ItemLines); }
		}


		//--------------------------------------------------------------------------------
		// Drawing.

		public void Draw(Graphics g)
		{
			base.SetGraphicsProperties(g);

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;

			
			/*
				---------
				| Title |
				---------
				| Info  |
				---------
				|  A  | B |
				-------------
			*/

			Rectangle titleArea = new Rectangle(0, 0, this.Width, this.Font.Height);
			Rectangle wheelAArea = Rectangle.Inflate(this.ItemArea, -1, 0); // Leaves 1 pixel margins at the edges for the borders.
			Rectangle wheelBArea = Rectangle.Inflate(this.ItemArea, 0, 0);
			// Subtracting 1 from the Y offset keeps the bottom border, which DrawRectangle draws
			// at Y + Height, on the last pixel row inside the control.
			wheelBArea.Offset(this.Width / 2, this.Height - wheelBArea.Height - 1); // wheelBArea overlaps wheelAArea by the margins to look like only one border line.
			wheelAArea.Offset(0, this.Height - wheelAArea.Height - 1);
			// The info block fills whatever height is left between the title bar and the top of
			// the wheel boxes.
			Rectangle infoArea = new Rectangle(0, titleArea.Height, this.Width, wheelAArea.Y - titleArea.Height);

			// Title.
			g.FillRectangle(Brushes.Black, titleArea);
			g.DrawString(this.Title, Font, Brushes.White, titleArea);

			// Info area.
			g.DrawString(this.InfoText, Font, Brushes.Black, infoArea);

			// Wheel A.
			g.DrawRectangle(Pens.Black, wheelAArea);
			g.DrawString(this.WheelAText, Font, Brushes.Black, wheelAArea);

			// Wheel B.
			g.DrawRectangle(Pens.Black, wheelBArea);
			g.DrawString(this.WheelBText, Font, Brushes.Black, wheelBArea);
		}

		//--------------------------------------------------------------------------------
		// Layout.

		protected override void Dispose(bool disposing)
		{
			// components is only disposed when called from Dispose(), not from a finalizer.
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}



		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ScreenControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 12F);
			this.BackColor = System.Drawing.Color.White;
			this.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.Name = "ShapeView";
			this.Size = new System.Drawing.Size(94, 74);
			this.ResumeLayout(false);

		}

	}
}
