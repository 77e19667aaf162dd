/*
 * Draws a handle button as a rounded, bordered tile into a DrawingVisual, with colours taken from
 * a handle view model. Setting RenderBounds or RenderSize triggers Render, which picks background
 * and foreground brushes from the model's load flags and selection state and passes them to
 * RenderCore. RenderCore draws a transparent hit area and a border tinted by an opaque halo
 * colour, then hands the inner rectangle to RenderContents, which subclasses override. Helpers
 * format and place text, fit images uniformly, and draw a strip of attribute letters coloured by
 * mask bits. The brushes are static and shared by all instances, and virtual brush properties let
 * subclasses swap them.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Weltezo.Acw.Titan;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class HandleButtonVisual : DrawingVisual, IDisposable
	{
		#region Colors
		/// <summary>
		/// Shared by all instances and null until assigned. The virtual brush properties below
		/// default to these, and RenderCore casts BorderBrush to SolidColorBrush, so that brush
		/// must be a solid colour.
		/// </summary>
		public static Brush DefaultBackgroundBrush;
		public static Brush DefaultSelectedBrush;
		public static Brush DefaultActiveBrush;
		public static Brush DefaultHighlightBrush;
		public static Brush PreviewSelectedBrush;
		public static Brush PreviewDeSelectedBrush;
		public static Brush DefaultPreviewInMarqueeBrush;
		public static Brush InProgrammerBrush;

		public static Brush DefaultForegroundBrush;
		public static Brush DefaultDarkForegroundBrush;
		public static Brush DefaultBorderBrush;
		public static Brush IPCGBESOffBrush;
		public static Brush ABLoadedBrush;
		public static Brush BlindLoadedBrush;
		#endregion
		
		private Rect renderBounds;
		private Pen borderPen;
		/// <summary>
		/// One formatted strip of attribute letters, shared by every instance. PrepareIpcgbes
		/// creates it on first use with that caller's pixelsPerDip, and DrawIpcgbes recolours it
		/// before each draw, so the strip must be prepared before it is drawn.
		/// </summary>
		private static FormattedText ipcgbesFormattedText;
		protected static Size ipcgbesSize;

		/// <summary>
		/// A changed rectangle clears cached text and redraws at once; an equal rectangle does
		/// nothing.
		/// </summary>
		public Rect RenderBounds
		{
			get => renderBounds;
			set
			{
				if (renderBounds != value)
				{
					renderBounds = value;
					InvalidateCachedText();
					Render();
				}
			}
		}

		protected virtual void InvalidateCachedText() {}

		public Size RenderSize
		{
			get => RenderBounds.Size;
			set => RenderBounds = new Rect(value);
		}


		public void Render()
		{
			Render(GetBrackgroundBrush(), GetForegroundBrush());
		}

		/// <summary>
		/// Priority is ABLoaded, then BlindLoaded, then the selection state. With no Info, or a
		/// state not listed, the plain background is used.
		/// </summary>
		protected virtual Brush GetBrackgroundBrush()
		{
			if (Info == null) return BackgroundBrush;

			if (Info.ABLoaded) return ABLoadedBrush;

			if (info.BlindLoaded) return BlindLoadedBrush;

			switch (Info.SelectionState)
			{
				case HandleState.Selected: return SelectedBrush;
				case HandleState.Active: return ActiveBrush;
				case HandleState.Highlighted: return HighlightBrush;
				case HandleState.PreviewSelected: return PreviewSelectedBrush;
				case HandleState.PreviewDeSelected: return PreviewDeSelectedBrush;
				case HandleState.PreviewInMarquee: return PreviewInMarqueeBrush;
				case HandleState.InProgrammer: return InProgrammerBrush;
				default: return BackgroundBrush;
			}
		}

		protected virtual Brush BackgroundBrush => DefaultBackgroundBrush;
		protected virtual Brush BorderBrush => DefaultBorderBrush;
		protected virtual Brush SelectedBrush => DefaultSelectedBrush;
		protected virtual Brush ActiveBrush => DefaultActiveBrush;
		protected virtual Brush HighlightBrush => DefaultHighlightBrush;
		protected virtual Brush PreviewInMarqueeBrush => DefaultPreviewInMarqueeBrush;

		/// <summary>
		/// The foreground turns dark for ABLoaded and Selected and uses ActiveForegroundBrush when
		/// Active; BlindLoaded on its own leaves the default.
		/// </summary>
		protected virtual Brush GetForegroundBrush()
		{
			if (Info == null) return DefaultForegroundBrush;

			if (Info.ABLoaded) return DefaultDarkForegroundBrush;

			switch (Info.SelectionState)
			{
				case HandleState.Selected: return DefaultDarkForegroundBrush;
				case HandleState.Active: return ActiveForegroundBrush;
			}

			return DefaultForegroundBrush;
		}

		protected virtual Brush ActiveForegroundBrush => DefaultDarkForegroundBrush;

		private void Render(Brush backgroundBrush, Brush foregroundBrush)
		{
			// A zero width or height skips RenderOpen, so the visual keeps whatever it drew last.
			if (RenderBounds.Width == 0.0d || RenderBounds.Height == 0.0d)
			{
				return;
			}

			using (var dc = RenderOpen())
			{
				RenderCore(backgroundBrush, foregroundBrush, dc);
			}
		}


		/// <summary>
		/// Info must be set before any render with usable bounds, because this reads Info.Enabled
		/// and Info.Halo.
		/// </summary>
		protected virtual void RenderCore(Brush backgroundBrush, Brush foregroundBrush, DrawingContext dc)
		{
			if (RenderBounds == Rect.Empty)
			{
				return;
			}

			// A transparent fill over the full bounds makes the whole area hit-testable, including
			// the margin outside the rounded border.
			dc.DrawRectangle(Brushes.Transparent, null, RenderBounds);

			// Rect.Inflate returns Rect.Empty once a side would become negative, so bounds under 4
			// units wide or high stop here after drawing the hit area.
			Rect bounds = Rect.Inflate(RenderBounds, -2, -2);
			if (bounds == Rect.Empty)
			{
				return;
			}

			// Any opacity pushed here stays in effect until the drawing context closes, so it dims
			// the border and all contents.
			CheckEnabled(dc);

			if (borderPen == null)
			{
				// The pen gets its own brush that copies the border colour, so recolouring it
				// below leaves the shared BorderBrush untouched.
				borderPen = new Pen(new SolidColorBrush(((SolidColorBrush)BorderBrush).Color), 1);
			}


			// Only a fully opaque halo replaces the border colour. Otherwise the colour is reset,
			// because the pen persists between renders and would keep an earlier halo.
			if (Info.Halo.A == 255)
			{
				((SolidColorBrush)borderPen.Brush).Color = Info.Halo;
			}
			else
			{
				((SolidColorBrush)borderPen.Brush).Color = ((SolidColorBrush)BorderBrush).Color;
			}

			dc.DrawRoundedRectangle(backgroundBrush, borderPen, bounds, 5, 5);
			// Example: bounds of 60x40 become 56x36 after the first inset and 52x36 here. Contents
			// are drawn only when both sides exceed 5.
			bounds = Rect.Inflate(bounds, -2, 0);

			if (bounds.Width > 5 && bounds.Height > 5)
			{
				RenderContents(foregroundBrush, dc, bounds);
			}
		}

		protected virtual void CheckEnabled(DrawingContext dc)
		{
			if (!Info.Enabled)
			{
				dc.PushOpacity(0.6);
			}
		}

		protected virtual void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
		{
		}

		/// <summary>
		/// Nothing is drawn when the bounds are 5 units high or less.
		/// </summary>
		protected static void DrawText(DrawingContext dc, FormattedText formattedText, Rect bounds, VerticalAlignment alignment)
		{
			if (bounds.Height > 5)
			{
				double top = 0;

				switch (alignment)
				{
					case VerticalAlignment.Top:
						top = 0;
						break;

					case VerticalAlignment.Center:
					case VerticalAlignment.Stretch:
						top = (bounds.Height - formattedText.Height) / 2;
						break;

					case VerticalAlignment.Bottom:
						top = bounds.Bottom - formattedText.Height;
						break;
				}
				dc.DrawText(formattedText, new Point(bounds.Left, top));
			}
		}

		protected void DrawText(DrawingContext dc, string text, Brush brush, Rect bounds, TextAlignment alignment, double fontSize, VerticalAlignment verticalAlign)
		{
			if (bounds.Height > 5)
			{
				FormattedText formattedText = FormatText(text, brush, bounds.Size, alignment, fontSize);
				DrawText(dc, formattedText, bounds, verticalAlign);
			}
		}

		/// <summary>
		/// The text is not trimmed and is limited to the given size, so its alignment applies
		/// within size.Width. pixelsPerDip comes from this visual's current DPI.
		/// </summary>
		protected FormattedText FormatText(string text, Brush brush, Size size, TextAlignment alignment, double fontSize)
		{
			
			return new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(Constants.General.StandardFontName), fontSize, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
			       {
				       Trimming = TextTrimming.None,
				       TextAlignment = alignment,
					   MaxTextWidth = size.Width,
				       MaxTextHeight = size.Height
			       };
		}


		/// <summary>
		/// Right alignment within a MaxTextWidth equal to the bounds width puts the text at the top
		/// right, even though it is drawn from TopLeft.
		/// </summary>
		protected void DrawTopRightText(Brush foregroundBrush, DrawingContext dc, Rect bounds, string text)
		{
			FormattedText numberText = FormatText(text, foregroundBrush, bounds.Size, TextAlignment.Right, NumberFontSize);
			dc.DrawText(numberText, bounds.TopLeft);
		}

		/// <summary>
		/// Returns the uniform scale that fits the content inside the target, which is the smaller
		/// of the two axis ratios. For example, a 100x20 target and 50x20 content give ratios of 2
		/// and 1, so the result is 1. A zero content side makes that axis 0, so the result is 0.
		/// </summary>
		protected static double CaclulateViewBoxScale(Size targetSize, Size contentSize)
		{
			double scaleX = DoubleUtil.IsZero(contentSize.Width) ? 0 : targetSize.Width / contentSize.Width;
			double scaleY = DoubleUtil.IsZero(contentSize.Height) ? 0 : targetSize.Height / contentSize.Height;

			return Math.Min(scaleX, scaleY);
		}


		protected void RenderIpcgbes(DrawingContext dc, AcwRecordMask acwRecordMask, Rect bounds, double pixelsPerDip)
		{
			bounds = PrepareIpcgbes(bounds, pixelsPerDip, out double scale, out Point scaleCentre);
			DrawIpcgbes(dc, acwRecordMask, bounds, scale, scaleCentre);
		}

		/// <summary>
		/// Reserves the lower half of the bounds, inset by 4 across and 1 down, for the strip; for
		/// example, (0,0,100,60) becomes (4,31,92,28). The scale fits the strip into that area. The
		/// centre is the midpoint of the text's bottom edge, so scaling keeps the strip anchored at
		/// its base.
		/// </summary>
		protected static Rect PrepareIpcgbes(Rect bounds, double pixelsPerDip, out double scale, out Point scaleCentre)
		{
			if (ipcgbesFormattedText == null)
			{
				ipcgbesFormattedText = new FormattedText("I P C G B E S FX", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Brushes.Transparent, pixelsPerDip);
				ipcgbesSize = new Size(ipcgbesFormattedText.Width, ipcgbesFormattedText.Height);
			}

			bounds.Height /= 2.0;
			bounds.Y += bounds.Height;
			bounds = Rect.Inflate(bounds, -4, -1);

			scale = CaclulateViewBoxScale(bounds.Size, ipcgbesSize);
			scaleCentre = GeometryExtensions.Midpoint(new Point(0, ipcgbesSize.Height), new Point(ipcgbesSize.Width, ipcgbesSize.Height));
			return bounds;
		}

		/// <summary>
		/// The translate centres the unscaled strip across the bounds and puts its bottom 1 unit
		/// above bounds.Bottom, rounded to whole units. The scale then shrinks it about its bottom
		/// centre, with the vertical factor at 0.9 of the horizontal.
		/// </summary>
		protected void DrawIpcgbes(DrawingContext dc, AcwRecordMask acwRecordMask, Rect bounds, double scale, Point scaleCentre)
		{
			dc.PushTransform(new TranslateTransform(Math.Round((bounds.Width - ipcgbesSize.Width) / 2 + bounds.Left), Math.Round(bounds.Bottom - ipcgbesSize.Height - 1)));
			dc.PushTransform(new ScaleTransform(scale, scale * 0.9, scaleCentre.X, scaleCentre.Y));

			Brush onBrush = GetForegroundBrush();

			// Each of the eight mask bits colours a two-character slice: bit i covers characters
			// 2i and 2i+1, so bit 0 is "I " and bit 7 is "FX". Every slice is set on each call
			// because the text object is shared.
			for (int i = 0; i < 8; i++)
			{
				if (((int) acwRecordMask & 1 << i) == 0)
				{
					ipcgbesFormattedText.SetForegroundBrush(IPCGBESOffBrush, i * 2, 2);
				}
				else
				{
					ipcgbesFormattedText.SetForegroundBrush(onBrush, i * 2, 2);
				}
			}

			dc.DrawText(ipcgbesFormattedText, new Point());

			// Pops the scale and then the translate, in reverse order of pushing.
			dc.Pop();
			dc.Pop();
		}

		public void Dispose()
		{
		}

		#region Info

		private HandleViewModel info;

		/// <summary>
		/// Changing Info neither clears cached text nor redraws, so the caller must call Render
		/// afterwards.
		/// </summary>
		public HandleViewModel Info
		{
			get => info;
			set
			{
				if (!ReferenceEquals(info,value))
				{
					info = value;
				}
			}
		}

		private double fontSize;


		/// <summary>
		/// Clears cached text on change but does not redraw.
		/// </summary>
		public double FontSize
		{
			get => fontSize;
			set
			{
				if (fontSize != value)
				{
					fontSize = value;
					InvalidateCachedText();
				}
			}
		}

		/// <summary>
		/// Number text is capped at 13: a FontSize of 18 gives 13, and 10 gives 10.
		/// </summary>
		public double NumberFontSize => Math.Min(13, FontSize);

		/// <summary>
		/// Fits the image inside the bounds, keeping its aspect ratio and centring it vertically.
		/// For example, a 10x10 image in 40x20 bounds scales by 2 to 20x20, and with Right
		/// alignment it starts 20 units left of bounds.Right. Empty bounds draw nothing, and
		/// Stretch throws.
		/// </summary>
		protected void DrawImageUniformFill(DrawingContext dc, ImageSource image, Rect bounds, HorizontalAlignment alignment)
		{
			if (bounds.Width <= 0 || bounds.Height <= 0)
			{
				return;
			}

			Size imageSize = new Size(image.Width, image.Height);
			double scale = CaclulateViewBoxScale(bounds.Size, imageSize);

			Size dispSize = new Size(image.Width * scale, image.Height * scale);
			Rect displayPosition;
			switch (alignment)
			{
				case HorizontalAlignment.Center:
					displayPosition = new Rect(bounds.X + ((bounds.Width - dispSize.Width) / 2.0), bounds.Y + ((bounds.Height - dispSize.Height) / 2.0), dispSize.Width, dispSize.Height);
					break;

				case HorizontalAlignment.Right:
					displayPosition = new Rect(bounds.Right - dispSize.Width, bounds.Y + ((bounds.Height - dispSize.Height) / 2.0), dispSize.Width, dispSize.Height);
					break;

				case HorizontalAlignment.Left:
					displayPosition = new Rect(bounds.Left, bounds.Y + ((bounds.Height - dispSize.Height) / 2.0), dispSize.Width, dispSize.Height);
					break;

				default:
					throw new NotImplementedException("Haven't worked that out yet");
			}

			dc.DrawImage(image, displayPosition);
		}

		#endregion
	}
}
