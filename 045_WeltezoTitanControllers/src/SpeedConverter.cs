/*
 * Shows a tempo stored in BPM either as BPM or as seconds per beat, depending on OutputUnits, and
 * turns typed text back into BPM. Seconds are 60 divided by BPM in both directions. MaxBpmValue,
 * fixed at construction, limits which values are converted. ChaseStateInfo.FormatChaseSpeed
 * formats the number for display.
 */
using System;
using System.Globalization;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    public class SpeedConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        private TempoUnitsSettings outputUnits;

        public SpeedConverter(float maxBpmValue)
        {
            this.MaxBpmValue = maxBpmValue;
        }

        public TempoUnitsSettings OutputUnits {
            get { return outputUnits;}
            set {
                if(outputUnits != value){
                    outputUnits = value;
                }
            }
        }
        public bool ShowUnits { get; set; }
        public float ClearValue { get; set; }
        public float MaxBpmValue { get; protected set; }

        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            float tempo = 0.0f;
            switch (this.OutputUnits) {
                case TempoUnitsSettings.BPM:
                    tempo = (float)value;
                    break;
                case TempoUnitsSettings.Seconds:
                    // In seconds mode, zero, negative and above-MaxBpmValue tempos show as 0.
                    // Example: 120 BPM shows as 0.5.
                    if ((float)value > 0.0f && (float)value <= this.MaxBpmValue) {
                        tempo = 60.0f / (float)value;
                    }
                    break;
                default:
                    // OutputUnits values other than BPM and Seconds throw in both directions.
                    throw new ObvolinExpertPanelException("Unknown speed unit");
                    
            }
            return ChaseStateInfo.FormatChaseSpeed(tempo, this.OutputUnits, ShowUnits);
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            if (!(value is string)) {
                throw new ArgumentException("This converter only supports string values.");
                
            }

            if (string.IsNullOrEmpty((string)value)) {
                return ClearValue;
            }

            switch (this.OutputUnits) {
                case TempoUnitsSettings.BPM:
                    // BPM text is parsed without checking MaxBpmValue, and text that is not a
                    // number throws FormatException.
                    return float.Parse((string)value, CultureInfo.InvariantCulture);
                case TempoUnitsSettings.Seconds:
                    float sec = 0.0f;
                    // Only a decimal point is allowed, so a sign or surrounding spaces make the
                    // parse fail and yield 0.
                    if (float.TryParse((string)value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out sec)) {
                        // Example: "0.5" gives 120 BPM when MaxBpmValue is at least 120. A time
                        // too short for that limit gives 0.
                        if (sec > 0.0f && 60.0f / sec <= this.MaxBpmValue) {
                            return 60.0f / sec;
                        }
                    }
                    return 0.0f;
                default:
                    throw new ObvolinExpertPanelException("Unknown speed unit");
            }
        }
    }
}
