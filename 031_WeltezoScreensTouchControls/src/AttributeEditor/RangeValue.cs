using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    /// <summary>
    /// The level an editor's slider or pad shows: ScaledValue runs from 0 to 1, Value is the same
    /// level between StartValue and EndValue (0 to 100 until a range is given). A level change
    /// is reported once, as "Value", whichever of the two was set; a range change is reported
    /// under its own name, so the editors send only level changes to the console.
    /// </summary>
    public class RangeValue : ViewModelBase
    {
        private double scaledValue;
        private double startValue;
        private double endValue = 100;

        public double ScaledValue
        {
            get { return scaledValue; }
            set
            {
                if (scaledValue != value)
                {
                    scaledValue = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public double Value
        {
            get { return startValue + scaledValue * (endValue - startValue); }
            set { ScaledValue = endValue == startValue ? 0 : (value - startValue) / (endValue - startValue); }
        }

        public double StartValue
        {
            get { return startValue; }
            set
            {
                if (startValue != value)
                {
                    startValue = value;
                    OnPropertyChanged("StartValue");
                }
            }
        }

        public double EndValue
        {
            get { return endValue; }
            set
            {
                if (endValue != value)
                {
                    endValue = value;
                    OnPropertyChanged("EndValue");
                }
            }
        }
    }
}
