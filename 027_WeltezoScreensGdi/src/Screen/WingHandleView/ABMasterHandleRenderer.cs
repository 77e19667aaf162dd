/*
 * Extends the master renderer with a status word in text row 2. The word is "PRESET" while the
 * bound handle is active, "X" while it is disabled, and "LIVE" otherwise. It is refreshed on every
 * state update and selection change, and drawn before the base level, legend and outline.
 */
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
	/// <summary>
	/// Renders A/B master handles with their level and preset or live status.
	/// </summary>
	class ABMasterHandleRenderer : MasterHandleRenderer
	{
		Rectangle abStatusRectangle;

		public ABMasterHandleRenderer(Handle handle, AcwHandleLocation location, Control parentControl) :
			base(handle, location, parentControl)
		{
		}

		public override void SelectedStateChanged()
		{
			UpdatesStatusString();
			base.SelectedStateChanged();
		}

		public override void UpdateStateInfo()
		{
			UpdatesStatusString();
			base.UpdateStateInfo();
		}

		string StatusString { get; set; }

		/// <summary>
		/// With no state info the previous word stays. Active is checked before Disabled, so a
		/// handle that is both active and disabled reads "PRESET".
		/// </summary>
		void UpdatesStatusString()
		{
			if (Info != null)
			{
				if (BoundHandle.Active)
				{
					StatusString = "PRESET";
				}
				else  if (BoundHandle.Disabled)
				{
					StatusString = "X";
				}
				else
				{
					StatusString = "LIVE";
				}
			}
		}
		#region Drawing

		public override void SetClientRectangle(RectangleF ClientRectangle)
		{
			base.SetClientRectangle(ClientRectangle);
			// The status takes row 2, one unit high. On a slot under 35 px high this rectangle is
			// empty and no status is drawn.
			abStatusRectangle = GetTextBounds(FullRectangle, 2, 1);
		}

		protected override void DoDrawing(Graphics graphics)
		{
			DrawABStatus(graphics);
			base.DoDrawing(graphics);
		}

		protected void DrawABStatus(Graphics graphics)
		{
			if (abStatusRectangle.Height > 0)
			{
				graphics.DrawString(StatusString, textFont, textBrush, abStatusRectangle, textFormat);
			}
		}

		#endregion
	}
}
