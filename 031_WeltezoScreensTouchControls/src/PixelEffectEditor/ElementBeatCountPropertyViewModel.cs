/*
 * Maps a beat count's source to a selector index and back, and provides the view model for a
 * beat-count property shared by the selected elements. Value changes update SourceType and the
 * display text. Stepping computes one new beat count and writes it to every selected element.
 * Writing back a difference is not supported, so changes go through StepValue.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    class BeatCountTypeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Custom maps to 0, ShapeSpread to 1, Keyframes to 2, and any other source to -1.
            AcwBeatCount beatCount = (AcwBeatCount)value;
            var source = beatCount.Source;
            switch (source) {
                case AcwBeatCountSource.Custom:
                    return 0;
                case AcwBeatCountSource.ShapeSpread:
                    return 1;
                case AcwBeatCountSource.Keyframes:
                    return 2;
                default:
                    return -1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Index 0 and any unknown index both give a custom count of 1, so choosing Custom
            // resets an earlier custom count to 1.
            switch ((int)value) {
                case 0:
                    return new AcwBeatCount(1);
                case 1:
                    return AcwBeatCount.ShapeSpread;
                case 2:
                    return AcwBeatCount.Keyframes;
                default:
                    return new AcwBeatCount(1);
            }

        }
    }

    class ElementBeatCountPropertyViewModel : ElementPropertyViewModel<AcwBeatCount>
    {
        public ElementBeatCountPropertyViewModel(IEnumerable<ElementPropertyContainer> properties)
            : base(properties)
        {
        }

        protected override void WriteBackDifference(AcwBeatCount oldValue, AcwBeatCount newValue)
        {
            throw new NotSupportedException();
        }

        private AcwBeatCountSource sourceType;

        public AcwBeatCountSource SourceType
        {
            get { return sourceType; }
            set
            {
                if (sourceType != value)
                {
                    sourceType = value;
                    OnPropertyChanged("SourceType");
                }
            }
        }

        protected override void OnValueChanged()
        {
            // SourceType is updated before the display text and the base notification.
            SourceType = Value.Source;

            DisplayValue = Value.ToString();
            base.OnValueChanged();
        }

        public override bool SupportsWheelAssign
        {
            get { return true; }
        }

        public override void IncrementValue(double amount, bool shiftEnabled)
        {
        }

        public override void StepValue(double delta, bool shiftEnabled)
        {
            AcwBeatCount newBeatCount;
            // Custom counts step by one whole beat, and a delta of zero counts as a step down.
            // Count 3 with delta +0.5 gives 4, and count 2 with delta 0 gives 1. Count 1 stepping
            // down, or any non-custom source, falls to 1. Math.Round rounds halves to even, so 1.5
            // stepping up gives 2.
            if (Value.IsCustom && (Value.Count > 1 || delta > 0)) {
                // Custom beat counts step by whole beats; otherwise fall back to a single beat
                newBeatCount = new AcwBeatCount(Math.Round(Value.Count + (delta>0? 1 : -1)));
            } else {
                newBeatCount = new AcwBeatCount(1);
            }
            // The same new value is written to every selected element, so elements with different
            // counts all end up with the value derived from Value.
            foreach (ElementPropertyContainer effectElement in SelectedElements)
            {
                effectElement.WriteBack(newBeatCount);
            }
        }
    }
}
