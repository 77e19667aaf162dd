/*
 * Draws an import fixture handle: the icon, then, when mapped, a faded green tick on the right and
 * the mapped user numbers along the bottom. After that come the user number, the legend and the
 * fixture address at the top right.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class ImportFixtureHandleButtonVisual : FixtureHandleButtonVisual
	{
		public static DrawingImage GreenTickImage;

		protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
		{
			RenderIcon(dc, bounds);

			if (ImportFixtureInfo.Mapped)
			{	
				dc.PushOpacity(0.35);
				DrawImageUniformFill(dc, GreenTickImage, Rect.Inflate(bounds, -3, -3), HorizontalAlignment.Right);
				dc.Pop();
				DrawText(dc, ImportFixtureInfo.MappedUserNumbers, foregroundBrush, bounds, TextAlignment.Center, NumberFontSize, VerticalAlignment.Bottom);
			}

		    RenderUserNumber(foregroundBrush, dc, bounds);
			RenderLegend(foregroundBrush, dc, bounds);

			string address = FixtureInfo.FixtureAddress.ToString();
			DrawTopRightText(foregroundBrush, dc, bounds, address);
		}

		/// <summary>
		/// Null when Info holds another view model type.
		/// </summary>
		protected ImportFixtureHandleViewModel ImportFixtureInfo => Info as ImportFixtureHandleViewModel;
	}
}
