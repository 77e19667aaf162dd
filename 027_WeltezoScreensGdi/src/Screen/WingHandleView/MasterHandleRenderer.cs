/*
 * Adds a level readout in text row 3, below a three-row legend. When a handle is bound, SetInfo
 * records whether its master is a BPM master. UpdateStateInfo then uses that flag to format the
 * level as beats or as a percentage.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
	/// <summary>
	/// Renders master handles with their current level.
	/// </summary>
	class MasterHandleRenderer : HandleRenderer
	{
		public MasterHandleRenderer(Handle handle, AcwHandleLocation location, Control parentControl) :
			base(handle, location, parentControl)
		{
		}

		protected MastersStateInfo Info
		{
			get { return base.Info as MastersStateInfo; }
		}

		protected override void SetInfo(StateInfo stateInfo)
		{
			base.SetInfo(stateInfo);

			// The flag is cleared first, so a handle without info, or one that is not a
			// MasterHandle, reads as a percentage.
			BPMMaster = false;

			if (info != null)
			{
				MasterHandle mHandle = BoundHandle as MasterHandle;

				if (mHandle != null)
				{
					BPMMaster = mHandle.Master.Type == AcwMasterType.BPMMaster;
				}
			}
		}

		public override void UpdateStateInfo()
		{
			// Missing info reads as 0. For a BPM master, a level of 120 gives "120 B"; otherwise a
			// level of 0.75 gives "75%".
			float level = Info == null ? 0 : Info.Level;

			if (BPMMaster)
			{
				IntensityString = string.Format("{0:0} B", level);
			}
			else
			{
				IntensityString = string.Format("{0:0}%", level * 100);
			}

			base.UpdateStateInfo();
		}

		/// <summary>
		/// Set by SetInfo during the base constructor's BoundHandle assignment, before the first
		/// UpdateStateInfo call reads it.
		/// </summary>
		bool BPMMaster { get; set; }
		string IntensityString { get; set; }

		#region Drawing

		public override void SetClientRectangle(RectangleF ClientRectangle)
		{
			base.SetClientRectangle(ClientRectangle);
			intensityRectangle = GetTextBounds(FullRectangle, 3, 1);
}

		protected override void SetLegendRectangle(Rectangle bounds)
		{
			legendRectangle = GetTextBounds(bounds, 0, 3);
		}

		protected override void DoDrawing(Graphics graphics)
		{
			DrawLevel(graphics);
			base.DoDrawing(graphics);
		}

		protected void DrawLevel(Graphics graphics)
		{
			if (intensityRectangle.Height > 0)
			{
				graphics.DrawString(IntensityString, textFont, textBrush, intensityRectangle, textFormat);
			}
		}
		#endregion
		private Rectangle intensityRectangle;
	}
}
