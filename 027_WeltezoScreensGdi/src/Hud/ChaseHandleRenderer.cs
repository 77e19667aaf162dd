/*
 * Draws a chase playback handle on the HUD, adding step position, speed and crossfade text to the
 * stepped-playback drawing. UpdateStateInfo copies values from the bound ChaseHandle's Info into
 * string fields, swaps the icon when the linked flag flips, and remaps a forward-running state to
 * the chase's play order. ConfigureClientRectangle splits the second half of the cell into a speed
 * band and a crossfade band. DoDrawing paints both strings only in double-info mode. The strings
 * stay unset until UpdateStateInfo has run with chase info present.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Graphics = System.Drawing.Graphics;

namespace Weltezo.Screens.Gdi.Hud
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class ChaseHandleRenderer : SteppedPlaybackHandleRenderer
    {
        /// <summary>
        /// Both fonts return BigFont, so changing BigFont changes the speed and crossfade text
        /// together.
        /// </summary>
        protected Font SpeedFont { get { return BigFont; } }
        protected string Speed { get { return speed; } set { speed = value; } }
        protected Font CrossFadeFont { get { return BigFont; } }
        protected string CrossFade { get { return crossFade; } set { crossFade = value; } }
        protected System.Drawing.RectangleF speedRectangle;
        protected System.Drawing.RectangleF crossFadeRectangle;
        protected StringFormat speedFormat;
        protected StringFormat crossFadeFormat;
        /// <summary>
        /// Starts white, but UpdateStateInfo overwrites its colour on every update that has chase
        /// info, so white only shows before the first such update.
        /// </summary>
        protected SolidBrush speedBrush = new SolidBrush(Color.White);
        /// <summary>
        /// Opaque highlight for the speed text, used while the temporary BPM differs from the
        /// stored BPM after rounding.
        /// </summary>
        protected System.Drawing.Color speedChangedColour = Color.FromArgb(255, 255, 120, 150);
        protected string speed;
        protected string crossFade;

        public ChaseHandleRenderer(Weltezo.Titan.Controllers.Handles.Handle handle, System.Windows.Forms.Control parentControl)
            : base(handle, parentControl)
        {
            // Config keys with fallback RGB defaults; the active default is the brighter of the
            // two greens.
            normalBackgroundColor = GetColorFromConfig("ChaseBackgroundColour", 17, 46, 19);
            activeBackgroundColour = GetColorFromConfig("ChaseActiveBackgroundColour", 46, 113, 52);

            // Keeps any image the base already set, and only fills in the chase icon when there is
            // none.
            if (BackgroundImage == null)
            {
                SetBackgroundImage(Weltezo.Screens.Gdi.Properties.Resources.ChaseIcon);
            }
            // GenericTypographic drops the default GDI+ padding, so text centres in its band
            // without extra margins; each string gets its own format object.
            speedFormat = new StringFormat(StringFormat.GenericTypographic) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            crossFadeFormat = new StringFormat(StringFormat.GenericTypographic) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        }

        /// <summary>
        /// Null when the bound handle is not a ChaseHandle; UpdateStateInfo reads Info from it
        /// without a check, so this renderer must only be bound to chase handles.
        /// </summary>
        protected ChaseHandle ChaseHandle { get { return BoundHandle as ChaseHandle; } }

        public override void UpdateStateInfo()
        {
            // The base update runs first, so the play-order remap below reads State after the base
            // has updated it.
            base.UpdateStateInfo();
            ChaseStateInfo info = ChaseHandle.Info;
            if(info != null && info.ChaseInfo != null)
            {
                // LinkedCopy caches the last linked flag, so the icon is reloaded only when the
                // flag flips, not on every update.
                if(info.PlaybackInfo.Linked != LinkedCopy)
                {
                    if(info.PlaybackInfo.Linked)
                    {
                        SetBackgroundImage(Weltezo.Screens.Gdi.Properties.Resources.LinkedChaseIcon);
                    }
                    else
                    {
                        SetBackgroundImage(Weltezo.Screens.Gdi.Properties.Resources.ChaseIcon); 
                    }
                    LinkedCopy = info.PlaybackInfo.Linked;
                }

                // One-based position over the cue count: step index 0 with 8 cues gives "1:8".
                StepNumber = (info.CurrentStepIndex + 1) + ":" + info.ChaseInfo.Cues.Count;
                // BPM units show a whole number, e.g. 120.4 becomes "120 BPM"; other units show
                // seconds with two decimals, e.g. 0.5 becomes "0.50s".
                if(info.SpeedUnits == TempoUnitsSettings.BPM)
                {
                    Speed = string.Format("{0:0}", info.Speed) + " BPM";
                }
                else
                {
                    Speed = string.Format("{0:F2}", info.Speed) + "s";
                }
                // Both values are rounded before comparing, so 120.4 against 120 keeps the normal
                // colour while 121.6 against 120 gets the highlight; Math.Round rounds halves to
                // even, so 120.5 counts as 120.
                if(Math.Round((double)info.ChaseInfo.TemporyBpm) != Math.Round((double)info.ChaseInfo.Bpm))
                {
                    speedBrush.Color = speedChangedColour;
                }
                else
                {
                    speedBrush.Color = foregroundColour; 
                }
                // One decimal place, e.g. 50 becomes "50.0%".
                CrossFade = string.Format("{0:0.0}", info.ChaseInfo.XFade) + "%";

                // Only update the play order icons if the chase is running. When not running, HudPlaybackHandle will show the play order icon 
                if (State == PlaybackStates.RunningForward)
                {
                    // A play order not matched below leaves State as RunningForward.
                    if (info.ChaseInfo.PlayOrder == Weltezo.Acw.Titan.AcwChasePlayOrder.Backwards)
                    {
                        State = PlaybackStates.RunningBackward;
                    }
                    else if (info.ChaseInfo.PlayOrder == Weltezo.Acw.Titan.AcwChasePlayOrder.Bounce)
                    {
                        State = PlaybackStates.RunningBounce;
                    }
                    else if(info.ChaseInfo.PlayOrder == Weltezo.Acw.Titan.AcwChasePlayOrder.Random)
                    {
                        State = PlaybackStates.RunningRandom;
                    }
                }
            }
        }

        protected override void ConfigureClientRectangle(RectangleF ClientRectangle)
        {
            // The speed and crossfade bands are both cut from SecondHalfRectangle, which is read
            // after the base layout call.
            base.ConfigureClientRectangle(ClientRectangle);
            SetBpmRectangle(SecondHalfRectangle);
            SetCrossFadeRectangle(SecondHalfRectangle);
        }

        /// <summary>
        /// Top half of the given rectangle: for Y 50 and height 40, the band is Y 50 with height
        /// 20.
        /// </summary>
        protected virtual void SetBpmRectangle(RectangleF ClientRectangle)
        {
            speedRectangle = new RectangleF(ClientRectangle.X,
                ClientRectangle.Y,
                ClientRectangle.Width,
                ClientRectangle.Height * 0.5f);
        }

        /// <summary>
        /// Bottom half, directly under the speed band: for Y 50 and height 40, it is Y 70 with
        /// height 20.
        /// </summary>
        protected virtual void SetCrossFadeRectangle(RectangleF ClientRectangle)
        {
            crossFadeRectangle = new RectangleF(ClientRectangle.X,
                ClientRectangle.Y + ClientRectangle.Height * 0.5f,
                ClientRectangle.Width,
                ClientRectangle.Height * 0.5f);
        }
        
        protected override void DoDrawing(Graphics graphics)
        {
            base.DoDrawing(graphics);
            // Speed and crossfade appear only in double-info mode; otherwise only the base drawing
            // shows.
            if (doubleInfoMode)
            {
                DrawBpm(graphics);
                DrawCrossFade(graphics);
            }
        }

        protected virtual void DrawBpm(Graphics graphics)
        {
            // speedBrush carries the colour chosen in UpdateStateInfo, while the crossfade text
            // uses the shared foreground brush.
            graphics.DrawString(Speed, SpeedFont, speedBrush, speedRectangle, speedFormat);
        }

        protected virtual void DrawCrossFade(Graphics graphics)
        {
            graphics.DrawString(CrossFade, CrossFadeFont, foregroundBrush, crossFadeRectangle, crossFadeFormat);
        }
    }
}
