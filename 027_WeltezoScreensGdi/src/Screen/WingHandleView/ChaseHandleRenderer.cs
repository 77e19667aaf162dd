/*
 * Shows a chase handle's current step and speed under its legend. UpdateStateInfo turns the state
 * info into a step string and a speed string. SetClientRectangle places them in text rows 2 and 3,
 * and DoDrawing draws them before the base legend and outline. Without state or chase info, both
 * strings are empty.
 */
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
	/// <summary>
	/// Renders chase handles with their current step and speed.
	/// </summary>
	class ChaseHandleRenderer : HandleRenderer
	{
		Rectangle stepNumberRectangle;
		Rectangle speedRectangle;
		/// <summary>
		/// C# runs field initializers before the base constructor, so these strings are set when
		/// that constructor calls UpdateStateInfo.
		/// </summary>
		string stepNumber = string.Empty;
		string speed = string.Empty;

		public ChaseHandleRenderer(Handle handle, AcwHandleLocation location, Control parentControl) :
			base(handle, location, parentControl)
		{
		}

		public ChaseStateInfo Info
		{
			get { return base.Info as ChaseStateInfo; }
		}

		public override void UpdateStateInfo()
		{
			if (Info == null || Info.ChaseInfo == null)
			{
				stepNumber = string.Empty;
				speed = string.Empty;
			}
			else
			{
				int currentStep = Info.CurrentStepIndex;
				// The step index is zero-based, so index 2 of 8 cues reads "3/8".
				stepNumber = (currentStep + 1).ToString() + "/" + Info.ChaseInfo.Cues.Count.ToString();

				// A BPM speed of 120.4 reads "120 B"; otherwise a time of 1.5 reads "1.50s".
				if (Info.SpeedUnits == TempoUnitsSettings.BPM)
				{
					speed = string.Format("{0:0}", Info.Speed) + " B";
				}
				else
				{
					speed = string.Format("{0:F2}", Info.Speed) + "s";
				}
			}
			base.UpdateStateInfo();
		}

		#region Drawing

		public override void SetClientRectangle(RectangleF ClientRectangle)
		{
			base.SetClientRectangle(ClientRectangle);
			stepNumberRectangle = GetTextBounds(FullRectangle, 2, 1);
			speedRectangle = GetTextBounds(FullRectangle, 3, 1);
		}

		protected override void SetLegendRectangle(Rectangle bounds)
		{
			// The legend takes rows 0 and 1, leaving rows 2 and 3 for the step and the speed.
			legendRectangle = GetTextBounds(bounds, 0, 2);
		}

		protected override void DoDrawing(Graphics graphics)
		{
			DrawText(graphics, stepNumberRectangle, stepNumber);
			DrawText(graphics, speedRectangle, speed);
			base.DoDrawing(graphics);
		}

		protected virtual void DrawText(Graphics graphics, Rectangle rect, string value)
		{
			if (rect.Height > 0)
			{
				graphics.DrawString(value, textFont, textBrush, rect, textFormat);
			}
		}
		#endregion
	}
}
