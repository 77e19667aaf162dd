/*
 * Extends Slider with four track-click behaviours chosen by TrackClickMode. Disabled swallows
 * presses away from the thumb, and Jump lets a press move the thumb to the pointer. Grab does the
 * same but first captures the mouse to the thumb, and Snap replays each left-button move as a
 * fresh press so the thumb keeps following the pointer. SnapModeChanged turns the mode into
 * IsMoveToPointEnabled, and OnApplyTemplate caches the template's thumb for Grab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
   /// Provides a slider control whose value can be modified in discrete increments (discreteness is determined via <see cref="Slider.SmallChange"/>).
   /// </summary>
   public class SnapSlider
      : Slider
   {
      #region Private Data.
      private Thumb ThumbPart;
      #endregion
      public SnapSlider()
      {
         // Property-changed callbacks do not run for a default value, so this call applies the
         // default Snap mode's IsMoveToPointEnabled setting.
         this.SnapModeChanged();
      }

      public override void OnApplyTemplate()
      {
         Track TrackPart = this.GetTemplateChild("PART_Track") as Track;
         if (TrackPart != null) {
            // Without a PART_Track in the template, ThumbPart stays null and Grab mode skips the
            // capture.
            this.ThumbPart = TrackPart.Thumb;
         }
         base.OnApplyTemplate();
      }

      #region Public Methods - Dependency Property.
      /// <summary>
      /// Identifies the <see cref="TrackClickMode"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty TrackClickModeProperty = DependencyProperty.Register(
         "TrackClickMode", typeof(SliderTrackSnapMode), typeof(SnapSlider),
         new UIPropertyMetadata(SliderTrackSnapMode.Snap, new PropertyChangedCallback(SnapModeChanged)));
      /// <summary>
      /// Denotes what the slider should behave when the track is clicked.
      /// </summary>
      public SliderTrackSnapMode TrackClickMode
      {
         get
         {
            return (SliderTrackSnapMode)GetValue(TrackClickModeProperty);
         }
         set
         {
            SetValue(TrackClickModeProperty, value);
         }
      }
      public static void SnapModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         SnapSlider slider = (SnapSlider)d;
         slider.SnapModeChanged();
      }
      private void SnapModeChanged()
      {
         switch (this.TrackClickMode) {
         case SliderTrackSnapMode.Jump:
         case SliderTrackSnapMode.Snap:
         case SliderTrackSnapMode.Grab:
            this.IsMoveToPointEnabled = true;
            return;
         case SliderTrackSnapMode.Disabled:
            this.IsMoveToPointEnabled = false;
            return;
         }
      }

      #endregion
      #region Private Methods.
      protected override void OnPreviewMouseMove(MouseEventArgs e)
      {
         // In Snap mode, a move with the left button held is replayed as a synthetic press so that
         // the base slider moves the thumb to the pointer again; base move handling runs only in
         // the other modes.
         if (this.TrackClickMode == SliderTrackSnapMode.Snap) {
            if (e.LeftButton == MouseButtonState.Pressed) {
               this.OnPreviewMouseLeftButtonDown(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) {
                  RoutedEvent = PreviewMouseLeftButtonDownEvent,
                  Source = e.Source
               });
               return;
            }
         }
         else {
            base.OnPreviewMouseMove(e);
         }
      }
      protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         Boolean cancelClick = false;
         // Disabled mode marks the press handled unless FindVisualParent returns a Track and
         // IsVisualDescendent places the pressed element under that track's Thumb, so only presses
         // on the thumb get through.
         if (this.TrackClickMode == SliderTrackSnapMode.Disabled) {
            Track track = VisualTreeHelperExtended.FindVisualParent<Track>(e.OriginalSource as DependencyObject);
            if (track == null || !VisualTreeHelperExtended.IsVisualDescendent(track.Thumb, e.OriginalSource as DependencyObject)) {
               cancelClick = true;
            }
         }
         if (cancelClick) {
            e.Handled = true;
            return;
         }
         if (this.TrackClickMode == SliderTrackSnapMode.Grab) {
            // The mouse is captured to the cached thumb before base handling moves the thumb to
            // the press point.
            if (this.ThumbPart != null) {
               this.ThumbPart.CaptureMouse();
            }
         }
         base.OnPreviewMouseLeftButtonDown(e);
      }
      #endregion
   }
}
