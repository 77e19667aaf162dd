/*
 * Renders an element's text as filled, stroked geometry. The font family, style flags and text
 * build a FormattedText, which becomes frozen geometry centred on the origin, plus a scale that
 * shrinks its longer side to 1. The text is rebuilt on a full refresh or when one of four property
 * ids changes. RenderCore pushes the scale around the draw.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Engine;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
	internal class PixelMapTextElementVisual : PixelMapGeometryVisual
	{
		public EffectTextElement Text { get { return Element as EffectTextElement; } }
	
		protected override void OnElementPropertyChanged(Menus.ActionParameterChangedEventArgs e)
		{
			base.OnElementPropertyChanged(e);
			if (Element != null)
			{
				if (e == null)
					FormattedText = CreateFormattedText(Text);
				else if (Text != null)
				{
					if (e.PropertyId == "DisplayText" || e.PropertyId == "FontStyle" ||e.PropertyId == "Spacing" ||e.PropertyId == "FontFamily")
						FormattedText = CreateFormattedText(Text);
				}
			}
		}

		private struct WpfCombinedFontStyle
		{
			public FontStyle FontStyle;
			public FontWeight FontWeight;
			public TextDecorationCollection Decorations;
		
			public WpfCombinedFontStyle(FontStyle style, FontWeight weight, TextDecorationCollection deco)
			{
				FontStyle = style;
				FontWeight = weight;
				Decorations = deco;
			}
		}
		
		private WpfCombinedFontStyle CreateNewFontStyle(PixelMapperFontStyle fontStyle)
		{
			FontWeight weight = new FontWeight();
			FontStyle style =new FontStyle();
			TextDecorationCollection textDecorations = new TextDecorationCollection();
	
			if ((fontStyle & PixelMapperFontStyle.Regular) == PixelMapperFontStyle.Regular)
				style = FontStyles.Normal;
		
			if ((fontStyle & PixelMapperFontStyle.Bold) == PixelMapperFontStyle.Bold)
				weight = FontWeights.Bold;
	
			// Italic is tested after Regular, so it wins when both flags are set; strikeout and
			// underline may both be added.
			if ((fontStyle & PixelMapperFontStyle.Italic) == PixelMapperFontStyle.Italic)
				style = FontStyles.Italic;
		
			if ((fontStyle & PixelMapperFontStyle.Strikeout ) == PixelMapperFontStyle.Strikeout )
				textDecorations.Add(TextDecorations.Strikethrough);
	
			if ((fontStyle & PixelMapperFontStyle.Underline) == PixelMapperFontStyle.Underline)
				textDecorations.Add(TextDecorations.Underline);
		
			return new WpfCombinedFontStyle(style, weight, textDecorations);
		}
			
		private FormattedText CreateFormattedText(Weltezo.Titan.PixelMapper.Engine.EffectTextElement Text)
		{
			FontFamily font = new FontFamily(Text.FontFamily);
			WpfCombinedFontStyle style = CreateNewFontStyle(Text.FontStyle);
			Typeface typeface = new Typeface(font, style.FontStyle, style.FontWeight, FontStretches.Normal);
			// The em size of 0.7 and the white brush only shape the text. The geometry carries no
			// brush, so drawing uses FillBrush and Pen.
			FormattedText text = new FormattedText(Text.DisplayText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 0.7, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
			text.SetTextDecorations(style.Decorations);
			return text;
		}

		private FormattedText formattedText;
		public FormattedText FormattedText
		{
			get
			{
				return formattedText;
			}
			set
			{			
				// Comparison is by reference, and each CreateFormattedText call returns a new
				// object, so a rebuild always refreshes the geometry.
				if (this.formattedText != value)
				{
					this.formattedText = value;
	
					if (formattedText != null)
					{
						// A 2.1×0.9 text scales by 1/2.1 on both axes, to 1×0.43, keeping its
						// aspect ratio.
						if (formattedText.Width > formattedText.Height)
							resizeToOneByOneTransform = new ScaleTransform(1/formattedText.Width, 1/formattedText.Width); 
						else
							resizeToOneByOneTransform = new ScaleTransform(1/formattedText.Height, 1/formattedText.Height); 

						// Offsetting by half the size centres the geometry on the origin, so the
						// scale, zoom and rotation pivot on its middle.
						double x = -formattedText.Width/2;
						double y = -formattedText.Height/2;
						Point point = new Point(x,y);
						
						textGeometry = formattedText.BuildGeometry(point);
						textGeometry.Freeze();
					}
					InvalidateRender();
				}
			}
		}
	
		Geometry textGeometry;
		ScaleTransform resizeToOneByOneTransform;

		protected override void RenderCore(DrawingContext dc)
		{
			// The pushed scale also thins the pen's stroke. Pop balances the push so that later
			// drawing is unscaled.
			dc.PushTransform(resizeToOneByOneTransform);
			dc.DrawGeometry(FillBrush, Pen, textGeometry);
			dc.Pop();
		}
	}
}
