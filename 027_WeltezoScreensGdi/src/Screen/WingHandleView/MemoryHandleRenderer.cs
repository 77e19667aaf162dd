/*
 * Shows which of eight attribute groups a memory handle's cue has recorded, as a four-by-two grid
 * in text rows 2 and 3 under a two-row legend. UpdateStateInfo copies the cue's attribute group
 * mask and treats a missing cue as no groups. DrawIpcgbes draws each set bit as its flag name and
 * each clear bit as a grey dash.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
	/// <summary>
	/// Renders memory handles with the attribute groups recorded in their cue.
	/// </summary>
	class MemoryHandleRenderer : HandleRenderer
	{
		AcwRecordMask mask;
        /// <summary>
        /// Static, so one brush is shared by every memory renderer.
        /// </summary>
        protected static SolidBrush greyBrush = new SolidBrush(Color.FromArgb(150,150,150));

        Rectangle ipcgbesRectangle;
		protected Font monoFont = new Font("Consolas", 7f, GraphicsUnit.Point);

        protected StringFormat momoFormat = new StringFormat(StringFormat.GenericTypographic)
        {
            Alignment = StringAlignment.Center
        };
        
		public MemoryHandleRenderer(Handle handle, AcwHandleLocation location, Control parentControl) :
			base(handle, location, parentControl)
		{
		}

		public MemoryStateInfo Info
		{
			get { return base.Info as MemoryStateInfo; }
		}

		public override void UpdateStateInfo()
		{
			if (Info == null || Info.Cue == null)
			{
				mask = AcwRecordMask.None;
			}
			else
			{
				mask = Info.Cue.AttributeGroups;
			}
			base.UpdateStateInfo();
		}

		#region Drawing

		public override void SetClientRectangle(RectangleF ClientRectangle)
		{
			base.SetClientRectangle(ClientRectangle);
			// The grid takes rows 2 and 3; on a slot under 35 px high it is empty and nothing is
			// drawn.
			ipcgbesRectangle = GetTextBounds(FullRectangle, 2, 2);
		}

		protected override void SetLegendRectangle(Rectangle bounds)
		{
			legendRectangle = GetTextBounds(bounds, 0, 2);
		}

		protected override void DoDrawing(Graphics graphics)
		{
			DrawIpcgbes(graphics);
			base.DoDrawing(graphics);
		}

		protected virtual void DrawIpcgbes(Graphics graphics)
		{
			if (ipcgbesRectangle.Height > 0)
			{
				// Each cell is a quarter of the area's width and half of its height.
				int unitWidth = ipcgbesRectangle.Width / 4;
				int unitHeight = ipcgbesRectangle.Height / 2;

				int column = 0;

				int right = 0;
				// Here right counts the cell across and column counts the row. Bits 0 to 3 fill
				// the top row from left to right and bits 4 to 7 fill the bottom row, so bit 5
				// lands at right 1, column 1.
				for (int i = 0; i < 8; i++)
				{
					if (right == 4)
					{
						column = column + 1;
						right = 0;
					}

					// Isolates bit i; a set flag is drawn by its name with "FX" shortened to "X".
					AcwRecordMask currentMask = mask & (AcwRecordMask)(1 << i);

					if (currentMask != AcwRecordMask.None)
					{
						// The top row is pushed 6 px below the area's top and the bottom row 3 px
						// below its half-height line, for set and clear cells alike.
						graphics.DrawString(
							currentMask.ToString().Replace("FX", "X"), monoFont, textBrush,
                            new Rectangle(
                                unitWidth * right + ipcgbesRectangle.Left,
                                unitHeight * column + ipcgbesRectangle.Top + 3 + (column == 0 ? 3 : 0),
                                unitWidth, unitHeight), momoFormat);
					}
					else
					{
                        graphics.DrawString("-", monoFont, greyBrush,
                            new Rectangle(
                                unitWidth * right + ipcgbesRectangle.Left,
                                unitHeight * column + ipcgbesRectangle.Top + 3 + (column == 0 ? 3 : 0),
                                unitWidth, unitHeight), momoFormat);

                    }
					right = right + 1;
				}
			}
		}
		#endregion
	}
}
