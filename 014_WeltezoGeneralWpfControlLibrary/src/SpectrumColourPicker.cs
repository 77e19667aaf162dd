/*
 * A templated colour picker that keeps two dependency properties, HSIColourValue and Colour, in
 * step. Setting either one updates the other, and the settingColour and settingHSI flags stop the
 * resulting callback from echoing back. Class handlers catch hue and saturation changes bubbling
 * from a SpectrumPane in the template and value changes from any RangeBase inside it, treating the
 * latter as intensity. Each handler writes a new HSI that keeps the components it did not change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace Weltezo.General.WpfControlLibrary
{
	[TemplatePart(Name = "PART_SpectrumPane", Type = typeof(SpectrumPane))]
   [TemplatePart(Name = "PART_IntensityBar", Type = typeof(IntensityBar))]
   public class SpectrumColourPicker : Control
   {
      static SpectrumColourPicker()
      {
         // Registering class handlers in the static constructor means every instance receives
         // these bubbling events from its template without subscribing per instance.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(SpectrumColourPicker), new FrameworkPropertyMetadata(typeof(SpectrumColourPicker)));
         EventManager.RegisterClassHandler(typeof(SpectrumColourPicker), SpectrumPane.HueSaturationChangedEvent,
            new RoutedPropertyChangedEventHandler<HSI>(hueSaturationChanged));
         EventManager.RegisterClassHandler(typeof(SpectrumColourPicker), RangeBase.ValueChangedEvent,
            new RoutedPropertyChangedEventHandler<double>(intensityChanged));
      }

      /// <summary>
      /// The default HSI(0, 0, 1.0) is a single instance shared by every picker; the handlers below
      /// always assign new HSI objects rather than altering the current one.
      /// </summary>
      public static readonly DependencyProperty HSIColourValueProperty = DependencyProperty.Register("HSIColourValue", typeof(HSI), typeof(SpectrumColourPicker),
                                                    new PropertyMetadata(new HSI(0, 0, 1.0), new PropertyChangedCallback(HSIColourValueChanged)));

      public HSI HSIColourValue
      {
         get { return (HSI)GetValue(HSIColourValueProperty); }
         set { SetValue(HSIColourValueProperty, value); }
      }

      private static void HSIColourValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
      {
         SpectrumColourPicker scp = sender as SpectrumColourPicker;
         HSI hsiValue;
         // A null or non-HSI new value leaves Colour unchanged.
         if (scp != null && scp.settingHSI == false && (hsiValue = e.NewValue as HSI) != null) {
            scp.settingColour = true;
            try {
               scp.Colour = hsiValue.ToColour();
            }
            finally {
               scp.settingColour = false;
            }
         }

      }

      public static readonly DependencyProperty ColourProperty = DependencyProperty.Register("Colour", typeof(Color), typeof(SpectrumColourPicker),
                                                    new UIPropertyMetadata(new PropertyChangedCallback(WPFColourValueChanged)));

      public Color Colour
      {
         get { return (Color)GetValue(ColourProperty); }
         set { SetValue(ColourProperty, value); }
      }

      private static void WPFColourValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
      {
         SpectrumColourPicker scp = sender as SpectrumColourPicker;
         // HSI.FromColor drives the reverse direction; settingHSI makes the HSIColourValue
         // callback skip writing Colour back from the converted value.
         if (scp != null && scp.settingColour == false && e.NewValue is Color) {
            scp.settingHSI = true;
            try {
               HSI hsi = HSI.FromColor((Color)e.NewValue);
               scp.HSIColourValue = hsi;
            }
            finally {
               scp.settingHSI = false;
            }
         }

      }

      private bool settingColour = false;

      private bool settingHSI = false;

      /// <summary>
      /// Defaults to false; this class only stores the flag and never reads it.
      /// </summary>
      public static readonly DependencyProperty ShowIntensityBarProperty = DependencyProperty.Register("ShowIntensityBar",
         typeof(bool), typeof(SpectrumColourPicker), new PropertyMetadata(false));

      public bool ShowIntensityBar
      {
         get { return (bool)GetValue(ShowIntensityBarProperty); }
         set { SetValue(ShowIntensityBarProperty, value); }
      }

      public static readonly DependencyProperty ShowPreviewProperty = DependencyProperty.Register("ShowPreview",
         typeof(bool), typeof(SpectrumColourPicker), new PropertyMetadata(true));
      public bool ShowPreview
      {
         get { return (bool)GetValue(ShowPreviewProperty); }
         set { SetValue(ShowPreviewProperty, value); }
      }


      private static void hueSaturationChanged(object sender, RoutedPropertyChangedEventArgs<HSI> e)
      {
         SpectrumColourPicker scp = sender as SpectrumColourPicker;
         if (scp != null) {
            // Takes hue and saturation from the event and keeps the current intensity.
            scp.HSIColourValue = new HSI(e.NewValue.Hue, e.NewValue.Saturation, scp.HSIColourValue.Intensity);
         }
      }

      private static void intensityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         SpectrumColourPicker scp = sender as SpectrumColourPicker;
         if (scp != null) {
            // Any RangeBase value change that bubbles up, whatever its source, becomes the
            // intensity, while hue and saturation are kept.
            scp.HSIColourValue = new HSI(scp.HSIColourValue.Hue, scp.HSIColourValue.Saturation, e.NewValue);
         }
      }
   }
}
