/*
 * Renders memory handles with cue colours and a cue icon. The icon switches to a linked icon when
 * the playback info reports the playback as linked. A level bar along the right edge is laid out
 * with the tile and drawn over the base contents.
 */
using System.Windows.Forms;
using System.Drawing;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Hud
{
    public class MemoryHandleRenderer : PlaybackHandleRenderer
    {
        public MemoryHandleRenderer(Handle handle, Control parentControl)
            : base(handle, parentControl)
        {
            // These replace the base defaults after the base constructor has run; the gradient
            // takes them up the next time SelectedStateChanged recomputes it.
            normalBackgroundColor = GetColorFromConfig("CueBackgroundColour", 43, 46, 17);
            activeBackgroundColour = GetColorFromConfig("CueActiveBackgroundColour", 104, 113, 46);

            // The image may already be set, because the base constructor's call to UpdateStateInfo
            // reaches the override below, which can choose the cue or linked icon.
            if (BackgroundImage == null)
            {
                SetBackgroundImage(Screens.Gdi.Properties.Resources.CueIcon);
            }

        }

        protected MemoryHandle MemoryHandle { get { return BoundHandle as MemoryHandle; } }

        /// <summary>
        /// The icon changes only when the linked state differs from LinkedCopy, so repeated updates
        /// do not rebuild the bitmap. LinkedCopy still changes when the "UseBackgroundIcons"
        /// setting blocks the image.
        /// </summary>
        public override void UpdateStateInfo()
        {
            base.UpdateStateInfo();
            PlaybackStateInfo memoryInfo = MemoryHandle.Info;
            if (memoryInfo != null && memoryInfo.PlaybackInfo != null && memoryInfo.PlaybackInfo.Linked != LinkedCopy)
            {
                if (memoryInfo.PlaybackInfo.Linked)
                {
                    SetBackgroundImage(Screens.Gdi.Properties.Resources.LinkedCueIcon);
                    LinkedCopy = true;
                }
                else
                {
                    SetBackgroundImage(Screens.Gdi.Properties.Resources.CueIcon);
                    LinkedCopy = false;
                }
            }
        }

        /// <summary>
        /// The level bar is laid out after the base layout, over the whole client rectangle rather
        /// than either half.
        /// </summary>
        protected override void ConfigureClientRectangle(RectangleF ClientRectangle)
        {
            base.ConfigureClientRectangle(ClientRectangle);
            SetLevelBarRectangle(ClientRectangle);
        }

        /// <summary>
        /// The bar is drawn after the base contents, so it covers the legend at the right edge.
        /// DrawControl's disabled overlay still goes over it.
        /// </summary>
        protected override void DoDrawing(Graphics graphics)
        {
            base.DoDrawing(graphics);
            DrawLevelBar(graphics);
        }

    }
}
