using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
	/// Implements a picker for selecting a hue and saturation. The picker shows the spectrum with
	/// the maximum saturation available for any hue.
	/// </summary>
	internal class SpectrumPane : Control
	{
		/// <summary>
		/// Registers the default style key so the control picks up its template from the theme
		/// dictionary for this type rather than the one for Control.
		/// </summary>
		static SpectrumPane()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SpectrumPane),
					new FrameworkPropertyMetadata(typeof(SpectrumPane)));
		}


		/// <summary>
		/// Initialises a new instance and fills the background with the hue spectrum.
		/// </summary>
		public SpectrumPane()
		{
			// The spectrum brush depends only on the hue list, not on the size, so it is built
			// once here and stretches with the control.
			createSpectrum();
		}


		/// <summary>
		/// Implements the HueSaturationChanged routed event.
		/// </summary>
		public static readonly RoutedEvent HueSaturationChangedEvent = EventManager.RegisterRoutedEvent("HueSaturationChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<HSI>), typeof(SpectrumPane));

		/// <summary>
		/// Occurs when the user has changed the hue, saturation or intensity of the
		/// selected colour.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<HSI> HueSaturationChanged
		{
			add { AddHandler(HueSaturationChangedEvent, value); }
			remove { RemoveHandler(HueSaturationChangedEvent, value); }
		}


		/// <summary>
		/// Implements the IsHueSaturationChanging dependency property.
		/// </summary>
		public static readonly DependencyProperty IsHueSaturationChangingProperty = DependencyProperty.Register("IsHueSaturationChanging", typeof(bool), typeof(SpectrumPane), new UIPropertyMetadata(false));

		/// <summary>
		/// Gets or sets a value indicating whether the user is currently changing the hue
		/// and saturation with the mouse.
		/// </summary>
		public bool IsHueSaturationChanging
		{
			get { return (bool)GetValue(IsHueSaturationChangingProperty); }
			set { SetValue(IsHueSaturationChangingProperty, value); }
		}


		/// <summary>
		/// Implements the MarkerPositionX dependency property.
		/// </summary>
		public static readonly DependencyProperty MarkerPositionXProperty = DependencyProperty.Register("MarkerPositionX", typeof(double), typeof(SpectrumPane), new UIPropertyMetadata(0.0));


		/// <summary>
		/// Gets or sets the horizontal position of the little marker we show to denote the chosen
		/// hue and saturation.
		/// </summary>
		public double MarkerPositionX
		{
			get { return (double)GetValue(MarkerPositionXProperty); }
			set { SetValue(MarkerPositionXProperty, value); }
		}


		/// <summary>
		/// Implements the MarkerPositionY dependency property.
		/// </summary>
		public static readonly DependencyProperty MarkerPositionYProperty = DependencyProperty.Register("MarkerPositionY", typeof(double), typeof(SpectrumPane), new UIPropertyMetadata(0.0));

		/// <summary>
		/// Gets or sets the vertical position of the little marker we show to denote the chosen
		/// hue and saturation.
		/// </summary>
		public double MarkerPositionY
		{
			get { return (double)GetValue(MarkerPositionYProperty); }
			set { SetValue(MarkerPositionYProperty, value); }
		}


		/// <summary>
		/// Implements the ActualColour dependency property
		/// </summary>
		public static readonly DependencyProperty ActualColourProperty = DependencyProperty.Register("ActualColour", typeof(HSI), typeof(SpectrumPane), new PropertyMetadata(new HSI(0, 0, 1), new PropertyChangedCallback(ActualColourChanged)));


		/// <summary>
		/// Gets or sets the actual colour, which is used to display the current color <see cref="HSI"/> marker.
		/// </summary>
		public HSI ActualColour
		{
			get { return (HSI)GetValue(ActualColourProperty); }
			set { SetValue(ActualColourProperty, value); }
		}


		/// <summary>
		/// Runs on every ActualColour change, so the marker follows colours set from code as well
		/// as those picked with the mouse.
		/// </summary>
		private static void ActualColourChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			SpectrumPane spectrum = (sender as SpectrumPane);
			if (spectrum != null && e.NewValue is HSI)
			{
				spectrum.UpdateMarkerPosition((HSI)e.NewValue);
			}
		}


		/// <summary>
		/// Implements the CornerRadius dependency property.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius),
											typeof(SpectrumPane),
													new PropertyMetadata(new CornerRadius(5, 2, 2, 5)));

		/// <summary>
		/// Gets or sets the <see cref="CornerRadius"/> of the control.
		/// </summary>
		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}


		/// <summary>
		/// Implements the ShowPreview dependency property
		/// </summary>
		public static readonly DependencyProperty ShowPreviewProperty = DependencyProperty.Register("ShowPreview", typeof(bool), typeof(SpectrumPane), new PropertyMetadata(true));


		/// <summary>
		/// Gets or sets whether the preview should be shown
		/// </summary>
		public bool ShowPreview
		{
			get { return (bool)GetValue(ShowPreviewProperty); }
			set { SetValue(ShowPreviewProperty, value); }
		}


		private Point mousePosition = new Point(0, 0);


		/// <summary>
		/// Updates the positions of the marker that indicates the chosen hue and saturation.
		/// </summary>
		protected void UpdateMarkerPosition(HSI hsi)
		{
			HSI localcolour = new HSI(hsi);
			// At zero intensity the hue and saturation are not meaningful, so the marker keeps the
			// current ActualColour's values instead of jumping.
			if (hsi.Intensity == 0)// If intensity is 0, the default HSI.Hue, HSI.Saturation assignments jump to green which is not beaneficial for this slider, so use the ActualColour's values
			{
				localcolour = new HSI(ActualColour);
			}
			// A drag pinned to the bottom edge keeps the mouse X, because at zero saturation every
			// hue maps to the same colour and the X computed from hue would jump.
			if (IsHueSaturationChanging && mousePosition.Y == ActualHeight)
			{
				this.MarkerPositionX = mousePosition.X;
				this.MarkerPositionY = this.ActualHeight;
			}
			else
			{
				// Hue 0 to 360 maps across the width; for example hue 180 on a 200 wide pane gives
				// X 100, and saturation 0.25 on a 100 high pane gives Y 75.
				this.MarkerPositionX = (localcolour.Hue / 360) * this.ActualWidth;
				this.MarkerPositionY = this.ActualHeight * (1 - localcolour.Saturation);
			}
			localcolour.Intensity = 1;
		}


		/// <summary>
		/// Overridden to update the selected hue and saturation when the user
		/// clicks the mouse on the saturation/hue control.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			// The click updates the mousePosition field that UpdateMarkerPosition checks.
			mousePosition = e.MouseDevice.GetPosition(this);
			// Capturing the mouse keeps move and button-up events coming while the drag leaves the
			// pane.
			Mouse.Capture(this);
			IsHueSaturationChanging = true;
			UpdateSelectedColour(mousePosition);
			base.OnPreviewMouseLeftButtonDown(e);
		}


		/// <summary>
		/// Overridden to update the selected hue and saturation when the user
		/// moves the mouse over the saturation/hue control
		/// </summary>
		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				mousePosition = e.MouseDevice.GetPosition(this);
				// X is kept just below the width so the hue stays under 360 and does not wrap to
				// the hue at 0.
				if (mousePosition.X > this.ActualWidth)
				{
					mousePosition.X = this.ActualWidth - 1;
				}
				else if (mousePosition.X < 0)
				{
					mousePosition.X = 0;
				}
				// Y may reach the full height, which gives zero saturation and matches the
				// bottom-edge check in UpdateMarkerPosition.
				if (mousePosition.Y > this.ActualHeight)
				{
					mousePosition.Y = this.ActualHeight;
				}
				else if (mousePosition.Y < 0)
				{
					mousePosition.Y = 0;
				}
				UpdateSelectedColour(mousePosition);
			}
			base.OnMouseMove(e);
		}


		/// <summary>
		/// Overridden to update the selected hue and saturation when the user releases
		/// the mouse.
		/// </summary>
		protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			// Releases the capture taken on button-down so other elements receive the mouse again.
			Mouse.Capture(null);
			IsHueSaturationChanging = false;
			base.OnMouseLeftButtonUp(e);
		}


		/// <summary>
		/// Update the selected hue and saturation when the user moves the mouse
		/// or clicks on the saturation/hue control.
		/// </summary>
		protected void UpdateSelectedColour(Point position)
		{
			HSI hsi = new HSI();
			// Inverse of the marker mapping: X 100 on a 200 wide pane gives hue 180, and Y 75 on a
			// 100 high pane gives saturation 0.25.
			hsi.Hue = (360 / this.ActualWidth) * position.X;
			hsi.Saturation = 1 - (position.Y / this.ActualHeight);
			// The old value is a copy of ActualColour; the pane raises the event but does not set
			// ActualColour itself, so a listener has to apply the new value.
			RoutedPropertyChangedEventArgs<HSI> changed = new RoutedPropertyChangedEventArgs<HSI>(new HSI(ActualColour), hsi, HueSaturationChangedEvent);
			this.RaiseEvent(changed);
		}


		/// <summary>
		/// Creates the hue spectrum. The saturation is at maximum for every hue.
		/// </summary>
		protected void createSpectrum()
		{
			LinearGradientBrush spectrum = new LinearGradientBrush();
			spectrum.StartPoint = new Point(0, 0.5);
			spectrum.EndPoint = new Point(1, 0.5);
			spectrum.ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation;
			IList<Color> colours = HSI.CreateSpectrum();
			// Stops are spread evenly; with 6 colours they sit at 0, 1/5 up to 1.
			double offset = 1.0 / (colours.Count - 1);
			int number;
			for (number = 0; number < colours.Count; number++)
			{
				spectrum.GradientStops.Add(new GradientStop(colours[number], number * offset));
			}
			// The last stop is set to exactly 1 so the final colour reaches the right edge; with
			// no colours this index is out of range.
			spectrum.GradientStops[number - 1].Offset = 1;

			Background = spectrum;
		}


		/// <summary>
		/// Overridden to update the positions of the hue and saturation marker
		/// when the control size changes.
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			// Skips the update while the size is zero, since the marker maths scales by the actual
			// size.
			if (sizeInfo.NewSize.Height > 0 && sizeInfo.NewSize.Width > 0)
			{
				this.UpdateMarkerPosition(ActualColour);
			}
			base.OnRenderSizeChanged(sizeInfo);
		}
	}
}
