/*
 * Polygon visual whose corner count follows the star element's Points on every property
 * notification; CornerPoints rerenders only when the count actually changes.
 */
using System.Windows;
using Weltezo.Titan.PixelMapper.Engine;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
	internal class PixelMapStarElementVisual : PixelMapPolygonElementVisual
	{
   public EffectStarElement  Star { get { return Element as EffectStarElement; } }

		protected override void OnElementPropertyChanged(Menus.ActionParameterChangedEventArgs e)
		{
			base.OnElementPropertyChanged(e);

			if (Star != null)
			{
				CornerPoints = Star.Points;
			}
		}
	}
}
