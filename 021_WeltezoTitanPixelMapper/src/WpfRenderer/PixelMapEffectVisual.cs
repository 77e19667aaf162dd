/*
 * Top-level visual for an effect engine. After the base drawing it paints the unit square with a
 * frozen brush, rebuilt from the engine's RGB bytes and BackgroundAlpha. Each child element
 * becomes a layer visual that shares this visual's image fetcher and is rendered at once.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Engine;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
	internal class PixelMapEffectVisual : PixelMapLayerVisual
	{
		public PixelMapEffectVisual()
		{
			BackgroundBrush = Brushes.Black;
		}

		private EffectEngine EffectElement { get { return Element as EffectEngine; } }

		protected override Visual GenerateVisualChild(EffectElement element)
		{
			// The direct cast throws if a child is not an EffectLayer.
			PixelMapLayerVisual newElement = new PixelMapLayerVisual()
			{
				Element = (EffectLayer)element,
				ImageFetcher = ImageFetcher,
			};
			
			newElement.Render();

			return newElement;

		}

		static readonly Rect UnitRectangle = new Rect(0,0,1,1);
		private Brush BackgroundBrush { get; set; }
		protected override void RenderCore(DrawingContext dc)
		{
			base.RenderCore(dc);
			dc.DrawRectangle(BackgroundBrush, null, UnitRectangle);
		}
	
		protected override Color GetColourFromSource()
		{
			byte red = default(byte);
			byte green = default(byte);
			byte blue = default(byte);
			EffectElement.GetRGBBytes(out red, out green, out blue);
			// BackgroundAlpha is scaled from 0..1 to a byte; 0.5 gives 127 after truncation.
			return Color.FromArgb((byte)(255*EffectElement.BackgroundAlpha), red, green, blue);
		}

		protected override void OnColourChanged()
		{
			SolidColorBrush newBrush = new SolidColorBrush(LayerColour);

			if (newBrush.CanFreeze)
				newBrush.Freeze();

			BackgroundBrush = newBrush;
			InvalidateRender();
		}
	}
}
