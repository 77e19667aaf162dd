/*
 * Base for shape visuals whose geometry is drawn in a unit space about the origin and then
 * stretched to the element's size by the zoom transform. ScaleX and ScaleY are set to Zoom times
 * Width and Height, both on zoom updates and when Height or Width alone changes. The constructor's
 * pen strokes with the same white brush that fills, so DrawingColour recolours the outline and the
 * fill together. The pen starts at thickness zero until StrokeThickness is set.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Weltezo.General.Utilities;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Engine;


namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
	internal abstract class PixelMapBoundedVisual : PixelMapElementVisual<EffectBoundedElement>
	{	
		public PixelMapBoundedVisual() : base()
		{
			fillBrush = new SolidColorBrush(Colors.White);
			pen = new Pen(fillBrush, StrokeThickness);
		}

		/// <summary>
		/// Rotation and zoom pivot on the origin, where the derived shapes centre their geometry.
		/// </summary>
		protected override void SetTransform()
		{
			AngleTransform.CenterX = 0;
			AngleTransform.CenterY = 0;
			
			ZoomTransform.CenterX = 0;
			ZoomTransform.CenterY = 0;

			base.SetTransform();
		}

		/// <summary>
		/// A bounded element holds no elements of its own, so a child gets an empty visual.
		/// </summary>
		protected override Visual GenerateVisualChild(EffectElement element)
		{
			return new DrawingVisual();
		}

		protected override void UpdateZoomProperties()
		{
			// For example, Zoom 2 and Width 0.5 give ScaleX 1, so a unit-wide drawing spans one
			// unit.
			ZoomTransform.ScaleX = Element.Zoom * Element.Width;
			ZoomTransform.ScaleY = Element.Zoom * Element.Height;
		}
		
		private double strokeThickness;
		public double StrokeThickness 
		{ 
			get{return strokeThickness;}
			set{
				// Near-equal values are ignored, so rounding noise does not touch the pen.
				if (!DoubleUtil.AreClose(strokeThickness, value))
				{
					strokeThickness = value;
					if (Pen != null)
						Pen.Thickness = strokeThickness;
				}
				}
		}

		protected SolidColorBrush fillBrush; 
		public virtual Brush FillBrush
		{
			get{return fillBrush;}
		}
	
		protected Pen pen;
		public virtual Pen Pen
		{
			get{return pen;}
		}
		Color elementColour = Colors.White;
		
		public Color DrawingColour
		{
			get{return elementColour;}
			set
			{
				if (elementColour != value)
				{
					elementColour = value;
	
					fillBrush.Color = elementColour;
				}
			}
		}

		protected static float GetSin(double degAngle)
		{
			return (float)Math.Sin(Math.PI*degAngle/180);
		}
	
		protected static float GetCos(double degAngle)
		{
			return (float)Math.Cos(Math.PI*degAngle/180);
		}

		protected void Swap(ref float val1, ref float val2)
		{
			float temp = val1;
			val1 = val2;
			val2 = temp;
		}

		protected override void OnElementPropertyChanged(Menus.ActionParameterChangedEventArgs e)
		{
			base.OnElementPropertyChanged(e);
			if (Element != null && e != null)
				switch (e.PropertyId)
				{
					case "Height":
							ZoomTransform.ScaleY = Element.Zoom * Element.Height;
						break;
	
					case "Width":
							ZoomTransform.ScaleX = Element.Zoom * Element.Width;
						break;
				}
		}
	

	}
}
