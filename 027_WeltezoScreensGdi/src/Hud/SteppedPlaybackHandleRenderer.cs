/*
 * Draws a stepped playback tile: a cue-progress bar rising on the left, a run-state icon in the
 * bottom-right corner, a step number at the bottom left, and the legend on top. UpdateStateInfo
 * extends the base by copying cue progress and mapping the live state onto PlaybackStates.
 * ConfigureClientRectangle places the icon and step number inside FirstHalfRectangle, while the
 * progress and level bars use the full client area. DoDrawing paints all parts in a fixed
 * back-to-front order, and Dispose releases the brushes built during layout under disposeLock.
 */
using Weltezo.Acw.Titan;
using Weltezo.Screens.Gdi.Properties;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Weltezo.Screens.Gdi.Hud
{
  public abstract class SteppedPlaybackHandleRenderer : PlaybackHandleRenderer
  {


    /// <summary>
    /// Fraction of the client width given to the progress bar; for example, 14 px of a 100 px tile.
    /// </summary>
    protected const float progressBarWidth = 0.14f;

    protected LinearGradientBrush runIconBrush;
    protected const float runIconRightMarginProportion = 0.05f;
    protected const float runIconBottomMarginProportion = 0.05f;
    protected const float runIconWidthProportion = 0.2f;
    protected const float runIconHeightProportion = 0.2f;
    protected RectangleF runIconRectangle;
    /// <summary>
    /// Keeps the icon white for its top 10 %, fades it to grey, then keeps it grey for the bottom
    /// 10 %.
    /// </summary>
    protected ColorBlend runIconBlend;

    protected RectangleF stepNumberRectangle;
    protected float stepNumberHeight;
		protected const float stepNumberWidthProportion = 0.8f;
    protected StringFormat stepNumberFormat;


    /// <summary>
    /// A placeholder until SetProgressBarRectangle replaces it with a gradient sized to the bar.
    /// </summary>
    protected Brush progressBarBrush = new SolidBrush(Color.Black);

    protected Font StepNumberFont
    {
      get
      {
        return SmallFont;
      }
    }

    protected override void SmallFontChanged()
    {
      base.SmallFontChanged();
      // Cached for SetStepNumberRectangle; it takes effect at the next layout.
      stepNumberHeight = StepNumberFont.GetHeight();
    }

    protected string stepNumber = "";

    protected enum PlaybackStates
    {
      Stopped,
      Paused,
      RunningForward,
      RunningBackward,
      RunningBounce,
      RunningRandom
    };

    /// <summary>
    /// Fraction of the cue completed. DrawProgressBar fills that share of the bar height, so values
    /// from 0 to 1 stay inside the bar.
    /// </summary>
    protected float cueProgress;


    protected virtual float CueProgress
    {
      get
      {
        return cueProgress;
      }
      set
      {
        cueProgress = value;
      }
    }

		protected PlaybackStates state;

    protected PlaybackStates State
    {
      get
      {
        return state;
      }
      set
      {
        state = value;
      }
    }

    protected string StepNumber
    {
      get
      {
        return stepNumber;
      }
      set
      {
        stepNumber = value;
      }
    }

    protected SteppedPlaybackHandle SteppedPlaybackHandle
    {
      get
      {
        return BoundHandle as SteppedPlaybackHandle;
      }
    }
    protected RectangleF progressBarRectangle;


    public SteppedPlaybackHandleRenderer(Handle handle, Control parentControl)
      : base(handle, parentControl)
    {

      // Near alignment with Far line alignment puts the step number in the bottom-left corner of
      // its band.
      stepNumberFormat = new StringFormat(StringFormat.GenericTypographic);
      stepNumberFormat.Alignment = StringAlignment.Near;
      stepNumberFormat.LineAlignment = StringAlignment.Far;

      runIconBlend = new ColorBlend(4);
      runIconBlend.Positions = new float[] { 0, .1f, .9f, 1 };
      runIconBlend.Colors = new Color[]
      {
        Color.FromArgb(255, 255, 255, 255),
        Color.FromArgb(255, 255, 255, 255),
        Color.FromArgb(255, 150, 150, 150),
        Color.FromArgb(255, 150, 150, 150)
      };
      // Gives runIconBrush a value before the first layout. SetRunIconRectangle replaces it with a
      // brush sized to the real icon and applies runIconBlend, which this first brush lacks.
      runIconRectangle = new RectangleF(0, 0, 1, 1);
      runIconBrush = new LinearGradientBrush(
        runIconRectangle, 
        Color.FromArgb(255, 255, 255, 255),
        Color.FromArgb(255, 150, 150, 150),
        90, 
        false);

    }

    protected override void ConfigureClientRectangle(RectangleF ClientRectangle)
    {
      // The base layout, the run icon and the step number all get FirstHalfRectangle rather than
      // the rectangle passed in; only the progress and level bars get the full client area.
      base.ConfigureClientRectangle(FirstHalfRectangle);
      SetProgressBarRectangle(ClientRectangle);
      SetLevelBarRectangle(ClientRectangle);
      SetRunIconRectangle(FirstHalfRectangle);
      SetStepNumberRectangle(FirstHalfRectangle);
    }

    private void SetProgressBarRectangle(RectangleF ClientRectangle)
    {
      progressBarRectangle = new RectangleF(
        ClientRectangle.X,
        ClientRectangle.Y,
        ClientRectangle.Width * progressBarWidth,
        ClientRectangle.Height);

      // The gradient runs at 90 degrees, from the high colour at the top of the bar to the low
      // colour at its bottom. It is rebuilt at each layout because a LinearGradientBrush is tied
      // to the rectangle it was made with.
      progressBarBrush = new LinearGradientBrush(progressBarRectangle, 
        GetColorFromConfig("ProgressBarHighColour", 150, 230, 97, 238), 
        GetColorFromConfig("ProgressBarLowColour", 150, 84, 8, 47), 
        90, false);
    }

    private void SetRunIconRectangle(RectangleF ClientRectangle)
    {
      // The icon is a square whose side is 20 % of the shorter edge. For example, a 100 x 60 area
      // at the origin gives side 12 and margins of 5 and 3, placing the icon at X 83, Y 45.
      float basis = ClientRectangle.Width < ClientRectangle.Height ? ClientRectangle.Width : ClientRectangle.Height;
      runIconRectangle = new RectangleF(
        ClientRectangle.X + ClientRectangle.Width - ClientRectangle.Width * runIconRightMarginProportion - basis * runIconWidthProportion,
        ClientRectangle.Y + ClientRectangle.Height - ClientRectangle.Height * runIconBottomMarginProportion - basis * runIconHeightProportion,
        basis * runIconWidthProportion,
        basis * runIconHeightProportion);

      runIconBrush = new LinearGradientBrush(
        runIconRectangle,
        Color.FromArgb(255, 255, 255, 255),
        Color.FromArgb(255, 150, 150, 150),
        90,
        false);
      runIconBrush.InterpolationColors = runIconBlend;

    }

    protected virtual void SetStepNumberRectangle(RectangleF ClientRectangle)
    {
      stepNumberRectangle = new RectangleF(
        ClientRectangle.X,
        ClientRectangle.Y + (float)ClientRectangle.Height - stepNumberHeight,
        ClientRectangle.Width * stepNumberWidthProportion,
        stepNumberHeight);

      stepNumberRectangle.Inflate(-1, 0);
    }


    protected override void DoDrawing(Graphics graphics)
    {
      // Does not call base.DoDrawing. The steps are listed in paint order, with the legend last so
      // it lies above the bars and the icon.
      DrawBackground(graphics);
      DrawBackgroundImage(graphics);
      DrawLevelBar(graphics);


      // A stopped playback shows no progress fill.
      if (State != PlaybackStates.Stopped)
      {
        DrawProgressBar(graphics);
      }
      DrawStepNumber(graphics);
      DrawRunIcon(graphics);
      DrawLegend(graphics);
    }

    private void DrawRunIcon(Graphics graphics)
    {
      switch (State)
      {
        case PlaybackStates.Stopped:
          DrawStopped(graphics);
          break;
        case PlaybackStates.Paused:
          DrawPaused(graphics);
          break;
        case PlaybackStates.RunningForward:
          DrawPlayForward(graphics);
          break;
        case PlaybackStates.RunningBackward:
          DrawPlayBackward(graphics);
          break;
        case PlaybackStates.RunningBounce:
          DrawPlayBounce(graphics);
          break;
        case PlaybackStates.RunningRandom:
          DrawPlayRandom(graphics);
          break;
      }
    }

    private void DrawStopped(Graphics graphics)
    {
      graphics.FillRectangle(runIconBrush, runIconRectangle);
    }

    private void DrawPaused(Graphics graphics)
    {
      // Draws two bars, each 30 % of the icon width, at offsets of 10 % and 60 %. This leaves 10 %
      // margins and a 20 % gap between them.
      RectangleF rectangle = runIconRectangle;
      rectangle.X += rectangle.Width * .1f;
      rectangle.Width *= .3f;
      graphics.FillRectangle(runIconBrush, rectangle);
      rectangle = runIconRectangle;
      rectangle.X += rectangle.Width * .6f;
      rectangle.Width *= .3f;
      graphics.FillRectangle(runIconBrush, rectangle);
    }

    private void DrawPlayForward(Graphics graphics)
    {
      // A triangle with its base on the left edge and its tip at the middle of the right edge.
      graphics.FillPolygon(runIconBrush, new PointF[]
        {new PointF(runIconRectangle.Left, runIconRectangle.Y),  
					new PointF(runIconRectangle.Left, runIconRectangle.Bottom), 
					new PointF(runIconRectangle.Right, runIconRectangle.Y + runIconRectangle.Height*.5f)});
    }

    private void DrawPlayBackward(Graphics graphics)
    {
      graphics.FillPolygon(runIconBrush, new PointF[]
        {new PointF(runIconRectangle.Right, runIconRectangle.Y),  
					new PointF(runIconRectangle.Right, runIconRectangle.Bottom), 
					new PointF(runIconRectangle.Left, runIconRectangle.Y + runIconRectangle.Height*.5f)});
    }

    private void DrawPlayBounce(Graphics graphics)
    {
      // The points cross diagonally, so the polygon forms two triangles that have their bases on
      // the left and right edges and meet at the centre.
      graphics.FillPolygon(runIconBrush, new PointF[]
        {new PointF(runIconRectangle.Left, runIconRectangle.Top),  
					new PointF(runIconRectangle.Right, runIconRectangle.Bottom), 
					new PointF(runIconRectangle.Right, runIconRectangle.Top),
          new PointF(runIconRectangle.Left, runIconRectangle.Bottom)});
    }


    private void DrawPlayRandom(Graphics graphics)
    {
      // Two triangles pointing away from each other, split by a gap from 45 % to 55 % of the
      // width.
      graphics.FillPolygon(runIconBrush, new PointF[]
        {new PointF(runIconRectangle.Left + runIconRectangle.Width * 0.55f, runIconRectangle.Top),  
					new PointF(runIconRectangle.Left + runIconRectangle.Width * 0.55f, runIconRectangle.Bottom), 
					new PointF(runIconRectangle.Right, runIconRectangle.Top + runIconRectangle.Height * 0.5f)
        });

      graphics.FillPolygon(runIconBrush, new PointF[]
        {new PointF(runIconRectangle.Left + runIconRectangle.Width * 0.45f, runIconRectangle.Top),  
					new PointF(runIconRectangle.Left + runIconRectangle.Width * 0.45f, runIconRectangle.Bottom), 
					new PointF(runIconRectangle.Left , runIconRectangle.Top + runIconRectangle.Height * 0.5f)});
    }

    private void DrawProgressBar(Graphics graphics)
    {
      // Fills from the bottom up. With height 80 and CueProgress 0.25 the fill is 20 high and
      // starts 60 below the top.
      graphics.FillRectangle(progressBarBrush,
        progressBarRectangle.X,
        progressBarRectangle.Y + (progressBarRectangle.Height - progressBarRectangle.Height * CueProgress),
        progressBarRectangle.Width,
        progressBarRectangle.Height * CueProgress);

    }

    protected virtual void DrawStepNumber(Graphics graphics)
    {
      graphics.DrawString(StepNumber, StepNumberFont, foregroundBrush, stepNumberRectangle, stepNumberFormat);
    }

    public override void UpdateStateInfo()
    {
      // The base fills in the legend, level and Enabled first.
      base.UpdateStateInfo();

      SteppedPlaybackStateInfo steppedPlaybackStateInfo = SteppedPlaybackHandle.Info;

      // Without live info, CueProgress and State keep their previous values.
      if (steppedPlaybackStateInfo != null &&
        steppedPlaybackStateInfo.LivePlaybackInfo != null)
      {
        CueProgress = steppedPlaybackStateInfo.LivePlaybackInfo.CueProgress;

        // Only Stopped, Paused and Running are mapped, and Running always becomes RunningForward;
        // any other live state leaves State as it was.
        if (steppedPlaybackStateInfo.LivePlaybackInfo.State == LivePlaybackStates.Stopped)
        {
          State = PlaybackStates.Stopped;
        }
        else if (steppedPlaybackStateInfo.LivePlaybackInfo.State == LivePlaybackStates.Paused)
        {
          State = PlaybackStates.Paused;
        }
        else if (steppedPlaybackStateInfo.LivePlaybackInfo.State == LivePlaybackStates.Running)
        {
          State = PlaybackStates.RunningForward;
        }
      }
    }
    public override void Dispose()
    {
      // After the base is disposed, releases the two brushes built during layout, all under the
      // base's disposeLock.
      lock (disposeLock)
      {
        base.Dispose();
        progressBarBrush.Dispose();
        runIconBrush.Dispose();
      }
    }
  }
}
