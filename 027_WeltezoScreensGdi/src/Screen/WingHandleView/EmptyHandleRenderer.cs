using System.Drawing;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
	/// <summary>
	/// Renders nothing on the canvas for when a Handle slot has no handle assigned to it.
	/// </summary>
	class EmptyHandleRenderer : HandleRenderer
	{
		public EmptyHandleRenderer(Handle handle, AcwHandleLocation location, Control parentControl) :
			base(handle, location, parentControl)
		{

		}

		protected override void DoDrawing(Graphics graphics)
		{
		}

		/// <summary>
		/// No rectangles are ever computed, and UpdateStateInfo skips the legend and selection
		/// updates, so the slot stays blank.
		/// </summary>
		public override void SetClientRectangle(RectangleF ClientRectangle)
		{
		}

		public override void UpdateStateInfo()
		{
		}
	}
}
