
/*
 * Draws an empty handle slot as a plain background with no icon or text. It stores the handle
 * itself rather than passing it to the base, enables itself, and uses a configured background
 * colour that defaults to black.
 */
namespace Weltezo.Screens.Gdi.Hud
{
    using System.Drawing;
    using System.Windows.Forms;

    public class EmptyHandleRenderer : HandleRenderer 
    {
        public EmptyHandleRenderer(Weltezo.Titan.Controllers.Handles.Handle handle, Control parentControl)
            : base(parentControl)
        {
            this.handle = handle;
            Enabled = true;
            normalBackgroundColor = GetColorFromConfig("EmptyHandleBackgroundColour", 0, 0, 0);
            SetBackgroundBrush(new RectangleF(0,0,1,1));
        }

        protected override void DoDrawing(Graphics graphics)
        {
            DrawBackground(graphics);
        }

        protected override Color[] GetBackgroundColourList(Color sourceColour)
        {
            // All four entries are the same colour, so no part of the background shade differs
            // from another.
            return new Color[] { sourceColour, sourceColour, sourceColour, sourceColour };
        }
    }
}
