/*
 * Draws a picture element's stored image, looked up by TitanId, fitted into a unit box centred on
 * the origin. It rerenders on a full refresh (null arguments) or when TitanId changes.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Engine;


namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
	internal class PixelMapPictureVisual : PixelMapBoundedVisual
	{
		public EffectPictureElement Picture { get { return Element as EffectPictureElement; } }

		protected override void OnElementPropertyChanged(Menus.ActionParameterChangedEventArgs e)
		{
			base.OnElementPropertyChanged(e);

			if (Element != null)
			{
				if (e == null)
					InvalidateRender();
				else if (Picture != null && e.PropertyId == "TitanId")
					InvalidateRender();
			}
		}

		/// <summary>
		/// Overriding with an auto-property keeps the fetcher in its own field, so setting it
		/// reaches neither the base field nor the children.
		/// </summary>
		public override IPixelMapperGraphic ImageFetcher { get; set; }
		protected override void RenderCore(DrawingContext dc)
		{
			if (ImageFetcher != null && Picture != null)
			{
				ImageSource bitmap = ImageFetcher.GetImageSourceFromStore(Picture.TitanId);
				if (bitmap != null)
				{
					Size imageSize;

					// A 200×100 image gives Size(1, 0.5), drawn from (-0.5, -0.25).
					if (bitmap.Height > bitmap.Width)
						imageSize = new Size(bitmap.Width/bitmap.Height, 1);
					else
						imageSize = new Size(1, bitmap.Height / bitmap.Width);

					Rect illustrationRectangle = new Rect (new Point (imageSize.Width/-2, imageSize.Height/-2), imageSize);

					dc.DrawImage(bitmap, illustrationRectangle);
				}
			}
		}

	}
}
