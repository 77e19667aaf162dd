/*
 * Renders one handle's intensity as a short centred text label with GDI+. UpdateStateInfo reads
 * the bound fixture's state and sets the text, underline and invert flags. Underline swaps the
 * font and Invert recolours the text brush, both under renderLock, and DrawControl takes the same
 * lock so a draw never sees a half-changed font or brush. The constructor binds the handle, which
 * runs UpdateStateInfo once so the text is ready before the first draw.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;


namespace Weltezo.Screens.Gdi.IntensityView
{
 internal class ChannelHandleRenderer : IChannelHandleRenderer
 {
  protected ProgrammerController programmers { get; set; }

  /// <summary>
  /// The private setter only reruns UpdateStateInfo when the reference actually changes.
  /// </summary>
  public Handle BoundHandle {
   get { return boundHandle; }
   private set
   {
    if (this.boundHandle!=value) {
     this.boundHandle = value;
     this.UpdateStateInfo();
    }
   }
  }

  public AcwHandleLocation BoundLocation { get; }

  public IEnumerable<Handle> AllHandles => this.BoundHandle.ToEnumerable();

  public string Text {
   get { return this.text; }
   set { this.text = value; }
  }

  /// <summary>
  /// A new 6.4 pt Tahoma font is built on each change, so only the style differs from the initial
  /// font.
  /// </summary>
  public bool Underline {
   get { return this.underline; }
   set
   {
    if (this.underline!=value) {
     lock (this.renderLock) {
      this.underline = value;
      this.textFont = new Font("Tahoma", 6.4f, (underline ? FontStyle.Underline : FontStyle.Regular), GraphicsUnit.Point);
     }
    }
   }
  }

  /// <summary>
  /// White text is used when inverted because DrawControl paints a black bar behind it.
  /// </summary>
  public bool Invert {
   get { return this.invert; }
   set
   {
    if (this.invert!=value) {
     lock (this.renderLock) {
      this.invert = value;
      if (invert) {
       this.textBrush.Color = Color.White;
      } else {
       this.textBrush.Color = Color.Black;
      }
     }
    }
   }
  }

  /// <summary>
  /// Non-fixture handles show nothing; a fixture with no info, or one that is neither in the
  /// context programmer nor above zero, shows "."; any other fixture shows its level. For example,
  /// intensity 0.456 formats 45.6 with "{0:00}" as "46", 0.05 gives "05", 0.99 gives "99", and
  /// anything above 0.99 shows "FL". A fixture in the programmer at zero shows "00".
  /// </summary>
  public void UpdateStateInfo()
  {
   if (this.BoundHandle is FixtureHandle) {
    FixtureStateInfo info = ((FixtureHandle)this.BoundHandle).Info;

    if (info!=null&&info.FixtureInfo!=null&&(info.FixtureInfo.IsInContextProgrammer||info.FixtureInfo.Intensity>0)) {
     this.Text = string.Format((info.FixtureInfo.Intensity>0.99 ? "FL" : "{0:00}"), info.FixtureInfo.Intensity*100);
     // Selected fixtures are drawn inverted and never underlined; otherwise the underline marks
     // membership of the context programmer.
     if (this.BoundHandle.Selected) {
      this.Invert = true;
      this.Underline = false;
     } else {
      this.Invert = false;
      this.Underline = info.FixtureInfo.IsInContextProgrammer;
     }
    } else {
     this.Text = ".";
     this.Underline = false;
     this.Invert = false;
    }
   } else {
    this.Text = "";
    this.Underline = false;
    this.Invert = false;
   }
  }

  /// <summary>
  /// Fader levels play no part in this renderer's output, so it does nothing.
  /// </summary>
  public void UpdateFaderLevels(AcwClientId clientIdOfOrigin, bool forceChange, HandleFaderMode? faderModeFilter = null)
  {
  }

  public RectangleF TextRectangle {
   get { return this.drawingRectangle; }
   private set { this.drawingRectangle = value; }
  }

  /// <summary>
  /// Shifts the text area down half a unit and trims one unit of height, so (0, 14, 38, 50) becomes
  /// (0, 14.5, 38, 49).
  /// </summary>
  public void SetClientRectangle(RectangleF clientRectangle)
  {
   lock (this.renderLock) {
    this.TextRectangle = new RectangleF(clientRectangle.X, clientRectangle.Y+0.5f, clientRectangle.Width, clientRectangle.Height-1);
   }
  }

  public Font TextFont {
   get { return this.textFont; }
   set { this.textFont = value; }
  }

  /// <summary>
  /// When inverted, the black bar is inset half a unit at each side and by 10% of the height at top
  /// and bottom: a height of 49 gives a 4.9 margin and a 39.2-high bar. The text is then centred in
  /// both directions by textFormat.
  /// </summary>
  public void DrawControl(Graphics graphics)
  {
   lock (this.renderLock) {
    if (this.invert) {
     float m = this.TextRectangle.Height*0.1f;
     graphics.FillRectangle(System.Drawing.Brushes.Black, this.TextRectangle.X+0.5f, this.TextRectangle.Y+m, this.TextRectangle.Width-1, this.TextRectangle.Height-m*2);
    }
    graphics.DrawString(this.Text, this.TextFont, this.textBrush, this.TextRectangle, this.textFormat);
   }
  }

  /// <summary>
  /// Each resource is nulled after disposal, so a second call does nothing.
  /// </summary>
  public void Dispose()
  {
   if (this.TextFont != null) {
    this.TextFont.Dispose();
    this.TextFont = null;
   }
   if (this.textBrush != null) {
    this.textBrush.Dispose();
    this.textBrush = null;
   }
  }

  /// <summary>
  /// Assigning BoundHandle runs UpdateStateInfo, so the label text is set when construction ends.
  /// </summary>
  public ChannelHandleRenderer(Handle handle, AcwHandleLocation location, ProgrammerController programmers)
  {
   this.textFormat.Alignment = StringAlignment.Center;
   this.textFormat.LineAlignment = StringAlignment.Center;
   this.programmers = programmers;
   this.BoundHandle = handle;
   this.BoundLocation = location;
  }

  private Handle boundHandle;

  private bool underline;

  private bool invert;

  private RectangleF drawingRectangle;

  private string text = "";

  private System.Drawing.Font textFont = new System.Drawing.Font("Tahoma", 6.4f, System.Drawing.GraphicsUnit.Point);

  /// <summary>
  /// Based on the typographic format; the constructor centres it horizontally and vertically.
  /// </summary>
  private StringFormat textFormat = new System.Drawing.StringFormat(StringFormat.GenericTypographic);

  private SolidBrush textBrush = new SolidBrush(Color.Black);

  /// <summary>
  /// Guards the font, brush colour, text rectangle and drawing against each other.
  /// </summary>
  private object renderLock = new object();
 }
}
