/*
 * Draws a palette tile: on top of the base renderer's output it adds a centred mask line just
 * above the user number and a coloured mode code in the bottom-right corner. UpdateStateInfo
 * copies the palette's user number, name, mask string and mode flags into properties and into
 * sharedBrush. ConfigureClientRectangle and SetLegendRectangle size the text areas from the font
 * heights cached in SmallFontChanged. DoDrawing then paints the base content, the mask and the
 * mode in that order, so the text lies over the base drawing.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Gdi.Properties;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Weltezo.Screens.Gdi.Hud
{
  public class PaletteHandleRenderer : HandleRenderer
  {

    /// <summary>
    /// Cleared by SetLegendRectangle when the tile is too short for an extra mask line; DrawMask
    /// checks it before drawing.
    /// </summary>
    protected bool drawMask = true;
    /// <summary>
    /// UpdateStateInfo rewrites its colour to match the palette mode, so the mode text changes
    /// colour without a new brush being made; Dispose releases it.
    /// </summary>
    protected SolidBrush sharedBrush = new SolidBrush(Color.White);

		protected RectangleF maskRectangle;
		protected float maskHeight;
		protected const float maskWidthProportion = 1;
		protected Color paletteSharedColour = Color.FromArgb(255, 251, 124, 227);
		protected Color paletteNormalColour = Color.FromArgb(255, 189, 251, 123);
		protected Color paletteGlobalColour = Color.FromArgb(255, 251, 124, 227);

    protected Font MaskFont
    {
      get
      {
        return SmallFont;
      }
    }

    protected Font SharedFont
    {
      get
      {
        return SmallFont;
      }
    }

    protected override void SmallFontChanged()
    {
      base.SmallFontChanged();
      // The rectangle setters read these cached fields, so a rectangle computed before a font
      // change keeps the old height until layout runs again.
      maskHeight = MaskFont.GetHeight();
      sharedHeight = SharedFont.GetHeight();
    }


    protected StringFormat maskFormat;

    protected RectangleF sharedRectangle;
    protected float sharedHeight;
		protected const float userNumberWidthProportion = 0.5f;
		protected const float sharedWidthProportion = 0.5f;
    protected StringFormat sharedNumberFormat;

		protected PaletteHandle PaletteHandle
		{
			get
			{
				return (PaletteHandle)BoundHandle;
			}
		}

		private string mask = "mask";

		protected string Mask
		{
			get
			{
				return mask;
			}
			set
			{
				mask = value;
			}
		}

		private string mode = string.Empty;

		protected string Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
			}
		}


    public PaletteHandleRenderer(Handle handle, Control parentControl)
      :base(handle, parentControl)
    {
	    SetBackgroundImage(Resources.PaletteIcon);
      normalBackgroundColor = GetColorFromConfig("PaletteBackgroundColour", 46, 31, 17);
      normalBackgroundColor = Color.FromArgb(46, 31, 17);

      // These are copies of GenericTypographic, so setting alignment does not change the shared
      // static format; the mask is centred both ways in its band.
      maskFormat = new StringFormat(StringFormat.GenericTypographic);
      maskFormat.Alignment = StringAlignment.Center;
      maskFormat.LineAlignment = StringAlignment.Center;

      sharedNumberFormat = new StringFormat(StringFormat.GenericTypographic);
      sharedNumberFormat.Alignment = StringAlignment.Center;
      sharedNumberFormat.LineAlignment = StringAlignment.Far;
  }

    protected override void ConfigureClientRectangle(RectangleF clientRectangle)
    {
      base.ConfigureClientRectangle(clientRectangle);
      SetMaskRectangle(clientRectangle);
      SetSharedRectangle(clientRectangle);
    }

	  protected override void SetLegendRectangle(RectangleF ClientRectangle)
	  {
		  base.SetLegendRectangle(ClientRectangle);

		  // The client height must exceed two mask lines plus the user number. For example, with
		  // maskHeight 12 and userNumberHeight 14 it must be over 38; otherwise the mask is hidden
		  // and the legend keeps its full height.
		  drawMask = ClientRectangle.Height > maskHeight*2 + userNumberHeight;

		  if (drawMask)
		  {
			  // Shrinks the legend so its text stays clear of the mask band below it.
			  legendRectangle.Height -= maskHeight;
		  }
	  }

    protected virtual void SetMaskRectangle(RectangleF ClientRectangle)
    {
      // Spans the full width, sits just above the user-number band and is nudged 2 px down. For
      // example, Y 0, height 60, userNumberHeight 14 and maskHeight 12 give a band at Y 36 that is
      // 12 high.
      maskRectangle = new RectangleF(    
        ClientRectangle.X,
        ClientRectangle.Y + (float)ClientRectangle.Height - userNumberHeight - maskHeight +2,
        ClientRectangle.Width,
        maskHeight);
    }

    protected virtual void SetSharedRectangle(RectangleF clientRectangle)
    {
      // Takes the right half of the bottom band. With X 0 and width 100 it starts at 50 and is 50
      // wide; Inflate(-2, 0) then narrows it to X 52, width 46.
      sharedRectangle = new RectangleF(
       clientRectangle.X + (float)clientRectangle.Width - clientRectangle.Width * sharedWidthProportion,
        clientRectangle.Y + (float)clientRectangle.Height - sharedHeight,
        clientRectangle.Width * sharedWidthProportion,
        sharedHeight);

      sharedRectangle.Inflate(-2, 0);
    }

    protected override void DoDrawing(Graphics graphics)
    {
      base.DoDrawing(graphics);
      DrawMask(graphics);
      DrawShared(graphics);
    }

    protected virtual void DrawMask(Graphics graphics)
    {
	    if (drawMask)
	    {
		    graphics.DrawString(Mask, MaskFont, foregroundBrush, maskRectangle, maskFormat);
	    }
    }

    protected virtual void DrawShared(Graphics graphics)
    {
      if (drawUserNumber)
	    {
		    graphics.DrawString(Mode, SharedFont, sharedBrush, sharedRectangle, sharedNumberFormat);
	    }
    }

    public override void UpdateStateInfo()
    {
      var paletteStateInfo = PaletteHandle.Info;
      if (paletteStateInfo != null)
      {
        // A missing PaletteInfo empties the user number; further down it also gives the legend
        // "Palette" and an empty mode.
        UserNumber = paletteStateInfo.PaletteInfo != null
          ? paletteStateInfo.PaletteInfo.UserNumber.ToString()
          : string.Empty;
        Mask = paletteStateInfo.MaskString;

        if (paletteStateInfo.PaletteInfo == null || paletteStateInfo.PaletteInfo.Name == "")
        {
          Legend = "Palette";
        }
        else
        {
          Legend = paletteStateInfo.PaletteInfo.Name;
        }

        if (paletteStateInfo.PaletteInfo != null)
        {
	        string currentMode = string.Empty;

					// Letters are appended in G, S, N order, and each matching flag overwrites the
					// brush colour, so the last match wins. For example, Global plus Normal gives
					// "GN" in the normal colour.
					if ((paletteStateInfo.PaletteInfo.PaletteMode & AcwPaletteMode.Global) == AcwPaletteMode.Global)
					{
						currentMode += "G";
						sharedBrush.Color = paletteGlobalColour;
					}
					if ((paletteStateInfo.PaletteInfo.PaletteMode & AcwPaletteMode.Shared) == AcwPaletteMode.Shared)
	        {
						currentMode += "S";
						sharedBrush.Color = paletteSharedColour;
					}
					if ((paletteStateInfo.PaletteInfo.PaletteMode & AcwPaletteMode.Normal) == AcwPaletteMode.Normal)
					{
						currentMode += "N";
						sharedBrush.Color = paletteNormalColour;
					}

	        Mode = currentMode;
        }
        else
        {
	        Mode = string.Empty;

				}



			}
			else
      {
        // Missing state info is only logged, at Information level; the previous legend, mask and
        // mode stay on screen.
        var excpetion = new ObvolinExpertPanelException("Null palette info");
        excpetion.Data["Handle"] = PaletteHandle.ToString();
        ExceptionManager.LogException(excpetion, TraceEventType.Information);
      }

      Enabled = BoundHandle.Enabled;
    }


    public override void Dispose()
    {

      base.Dispose();
      sharedBrush.Dispose();
    }

  }
}
