/*
 * Non-generic base that holds the engine element a visual shows and its image fetcher. A change of
 * fetcher is pushed down to every direct child visual of this type, so a whole subtree uses one
 * fetcher.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
	internal abstract class PixelMapElementVisual : DrawingVisual
	{
		private EffectElement element;

		public EffectElement Element 
		{ 
			get{return element;} 
			set
			{
				if (element != value)
					element = value;
			}
		}

		protected IPixelMapperGraphic imageFetcher;
		
		public virtual IPixelMapperGraphic ImageFetcher 
		{ 
			get{return imageFetcher;}
			set
			{
				if (imageFetcher != value)
				{
					imageFetcher = value;
					foreach (Object o in this.Children)
						if (o is PixelMapElementVisual)
							(o as PixelMapElementVisual).ImageFetcher = value;
				}
			}
		}

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		internal virtual void PrePaint()
		{}
	}
}
