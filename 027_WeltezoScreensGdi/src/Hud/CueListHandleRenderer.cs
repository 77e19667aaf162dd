/*
 * Draws a cue list playback handle, adding two cue lines to the stepped-playback drawing: the live
 * cue on a shaded band with edge lines, and the next cue below it. UpdateStateInfo swaps the icon
 * when the linked flag flips and turns the live and next cue ids into "number: description"
 * strings through the info's cue id map. ConfigureClientRectangle splits the second half of the
 * cell into the two text bands and rebuilds the gradient brush to fit them. DoDrawing paints the
 * cue lines only in double-info mode, and Dispose releases the brush and pen before calling the
 * base dispose.
 */
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Gdi.Hud
{
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.HandleObserver;
    using System.Drawing;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Screens.Layout;
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Screens.Layout.Gdi;
    using Graphics = System.Drawing.Graphics;
    using System.Drawing.Drawing2D;

    public class CueListHandleRenderer : SteppedPlaybackHandleRenderer 
    {
        public CueListHandleRenderer(Weltezo.Titan.Controllers.Handles.Handle handle, System.Windows.Forms.Control parentControl)
            : base(handle, parentControl)
        {
            normalBackgroundColor = GetColorFromConfig("CueListBackgroundColour", 17, 46, 33);
            activeBackgroundColour = GetColorFromConfig("CueListActiveBackgroundColour", 46, 113, 84);

            if (BackgroundImage == null)
            { 
                SetBackgroundImage(Weltezo.Screens.Gdi.Properties.Resources.CueListIcon);
            }
            // Left-aligned and vertically centred with typographic spacing; both cue lines share
            // this format.
            cueFormat = new StringFormat(StringFormat.GenericTypographic) { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
            // A 1x1 placeholder rectangle and opaque black brush keep the brush non-null before
            // the first layout; SetLiveCueRectangle replaces both.
            liveCueBackgroundRectangle = new RectangleF(0, 0, 1, 1);
            liveCueBackgroundBrush = new LinearGradientBrush(liveCueBackgroundRectangle, Color.FromArgb(0xff, 0x00, 0x00, 0x00), Color.FromArgb(0xff, 0x00, 0x00, 0x00), 90);
        }

        /// <summary>
        /// Null when the bound handle is not a CueListHandle; UpdateStateInfo reads Info from it
        /// without a check.
        /// </summary>
        protected CueListHandle CueListHandle { get { return BoundHandle as CueListHandle; } }

        public override void UpdateStateInfo()
        {
            base.UpdateStateInfo();
            CueListStateInfo info = CueListHandle.Info;
            if (info != null)
            {
                // PlaybackInfo is null-checked here, and LinkedCopy makes the icon reload only
                // when the linked flag changes.
                if (info.PlaybackInfo != null && info.PlaybackInfo.Linked != LinkedCopy)
                {
                    if (info.PlaybackInfo.Linked)
                    {
                        SetBackgroundImage(Weltezo.Screens.Gdi.Properties.Resources.LinkedCueListIcon);
                    }
                    else
                    {
                        SetBackgroundImage(Weltezo.Screens.Gdi.Properties.Resources.CueListIcon);
                    }
                    LinkedCopy = info.PlaybackInfo.Linked;
                }

                if (info.LivePlaybackInfo != null && info.Cues != null)
                {
                    // Maps cue id to cue information; when the map is null, the previous LiveCue
                    // and NextCue strings are kept.
                    Dictionary<int, PlaybackCueInformation> _cueMap = info.CueIdMap;
                    if (_cueMap != null)
                    {
                        PlaybackCueInformation cue;
                        // A found id gives text such as "3: Intro" from the cue number and its
                        // description; an id missing from the map clears the text to empty.
                        if (_cueMap.TryGetValue(info.LivePlaybackInfo.LiveCue, out cue))
                        {
                            LiveCue = string.Format("{0}: {1}", cue.CueNumber, cue.GetDescription());
                        }
                        else
                        {
                            LiveCue = "";
                        }

                        if (_cueMap.TryGetValue(info.LivePlaybackInfo.NextCue, out cue))
                        {
                            NextCue = string.Format("{0}: {1}", cue.CueNumber, cue.GetDescription());
                        }
                        else
                        {
                            NextCue = "";
                        }
                    }
                }
            }
        }


        public string LiveCue
        {
            get { return liveCue; }
            set { liveCue = value; }
        }
        private string liveCue;
        protected StringFormat cueFormat;
        protected Font CueFont { get { return BigFont; } }
        /// <summary>
        /// Text area for the live cue line, set during layout; the matching background rectangle is
        /// slightly wider than this area.
        /// </summary>
        protected RectangleF liveCueRectangle;
        protected RectangleF liveCueBackgroundRectangle;
        protected LinearGradientBrush liveCueBackgroundBrush;

        public string NextCue
        {
            get { return nextCue; }
            set { nextCue = value; }
        }
        private string nextCue;
        protected RectangleF nextCueRectangle;
        /// <summary>
        /// Translucent white pen (alpha 70) for the lines along the top and bottom edges of the
        /// live cue band; it is released in Dispose.
        /// </summary>
        protected Pen liveCueOutlinePen = new Pen(Color.FromArgb(70, 255, 255, 255));

        protected override void ConfigureClientRectangle(RectangleF ClientRectangle)
        {
            base.ConfigureClientRectangle(ClientRectangle);
            // Both cue bands come from SecondHalfRectangle, which is read after the base layout
            // call.
            SetLiveCueRectangle(SecondHalfRectangle);
            SetNextCueRectangle(SecondHalfRectangle);
        }

        protected virtual void SetLiveCueRectangle(RectangleF clientRectangle)
        {
            // Text is inset 5% on each side in the top half: width 100 at X 0 gives X 5 and width
            // 90.
            liveCueRectangle = new RectangleF(clientRectangle.X + clientRectangle.Width * 0.05f,
                clientRectangle.Y,
                clientRectangle.Width * 0.9f,
                clientRectangle.Height * 0.5f);
            // The background spans the full width at the text band's height; Inflate(1, 0) widens
            // it by one unit on each side, so X 0 and width 100 become X -1 and width 102.
            liveCueBackgroundRectangle = new RectangleF(clientRectangle.X,
                liveCueRectangle.Y,
                clientRectangle.Width,
                liveCueRectangle.Height);
            liveCueBackgroundRectangle.Inflate(1, 0);
            // Rebuilt to fit the new rectangle on each layout, shading top to bottom (90 degrees)
            // from alpha 0x32 black to alpha 0x64 black.
            liveCueBackgroundBrush = new LinearGradientBrush(liveCueBackgroundRectangle, Color.FromArgb(0x32, 0x00, 0x00, 0x00), Color.FromArgb(0x64, 0x00, 0x00, 0x00), 90);
        }

        protected virtual void SetNextCueRectangle(RectangleF clientRectangle)
        {
            // Same 5% inset and 90% width as the live cue, but placed in the bottom half.
            nextCueRectangle = new RectangleF(clientRectangle.X + clientRectangle.Width * 0.05f,
                clientRectangle.Y + clientRectangle.Height * 0.5f,
                clientRectangle.Width * 0.9f,
                clientRectangle.Height * 0.5f);
        }

        protected override void DoDrawing(Graphics graphics)
        {
            base.DoDrawing(graphics);
            // The cue lines are drawn only in double-info mode; otherwise only the base drawing
            // appears.
            if (doubleInfoMode)
            {
                DrawLiveCue(graphics);
                DrawNextCue(graphics);
            }
        }

        protected virtual void DrawLiveCue(Graphics graphics)
        {
            // The band is filled before the edge lines and the text, so both sit on top of the
            // shading.
            graphics.FillRectangle(liveCueBackgroundBrush, liveCueBackgroundRectangle);
            graphics.DrawLine(liveCueOutlinePen, liveCueBackgroundRectangle.Left, liveCueBackgroundRectangle.Top, liveCueBackgroundRectangle.Right, liveCueBackgroundRectangle.Top);
            graphics.DrawLine(liveCueOutlinePen, liveCueBackgroundRectangle.Left, liveCueBackgroundRectangle.Bottom, liveCueBackgroundRectangle.Right, liveCueBackgroundRectangle.Bottom);
            graphics.DrawString(LiveCue, CueFont, foregroundBrush, liveCueRectangle, cueFormat);
        }

        protected virtual void DrawNextCue(Graphics graphics)
        {
            // The next cue has no band or edge lines, only its text.
            graphics.DrawString(NextCue, CueFont, foregroundBrush, nextCueRectangle, cueFormat);
        }

        public override void Dispose()
        {
            // Runs under disposeLock so it cannot interleave with other code holding that lock;
            // nulling the brush and pen lets a second Dispose skip them, and base.Dispose runs
            // last inside the lock.
            lock (disposeLock)
            {
                if (liveCueBackgroundBrush != null)
                {
                    liveCueBackgroundBrush.Dispose();
                    liveCueBackgroundBrush = null;
                }
                if (liveCueOutlinePen != null)
                {
                    liveCueOutlinePen.Dispose();
                    liveCueOutlinePen = null;
                }
                base.Dispose();
            }
        }
    }
}
