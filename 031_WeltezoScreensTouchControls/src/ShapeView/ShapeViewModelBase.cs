/*
 * Holds the bindable display state of a shape: name, number, flags, cycles, beat count and the
 * formatted texts for speed, tempo, size, phase, spread and phase offset. Each plain property
 * raises PropertyChanged only when its value actually changes. Numeric values go through the
 * protected Set methods, which store the raw number and derive its display text in one step. A
 * value of -1 shows "Global", an off value shows "-", and anything else is formatted with at most
 * one decimal and a unit. The raw number properties raise no notification themselves, so bindings
 * see changes only through the display strings.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.ShapeView
{
    public class ShapeViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Shown in place of any value flagged as off, with no unit appended.
        /// </summary>
        private const string OffParameterDisplay = "-";
        bool off;
        bool isAbsolute;
        bool highlighted;
        string name = String.Empty;
        string userNumber = String.Empty;
        /// <summary>
        /// Cycles starts at positive infinity until a value is set.
        /// </summary>
        double cycles = Double.PositiveInfinity;
        /// <summary>
        /// Starts from the default beat count source.
        /// </summary>
        AcwBeatCount beatCount = new AcwBeatCount(default(AcwBeatCountSource));
        /// <summary>
        /// The display strings stay empty until the matching Set method runs.
        /// </summary>
        string speedDisplay = String.Empty;
        string tempoDisplay = String.Empty;
        string sizeDisplay = String.Empty;
        string fixturePhaseDisplay = String.Empty;
        string spreadDisplay = String.Empty;
        string phaseOffsetDisplay = String.Empty;

        public ShapeViewModelBase() : base() { }

        public string Name
        {
            get { return name; }
            set
            {
                // Skipping equal values keeps bindings from refreshing when nothing changed; every
                // setter below uses the same guard.
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string UserNumber
        {
            get { return userNumber; }
            set
            {
                if (userNumber != value)
                {
                    userNumber = value;
                    OnPropertyChanged("UserNumber");
                }
            }
        }

        public bool Off
        {
            get { return off; }
            set
            {
                if (off != value)
                {
                    off = value;
                    OnPropertyChanged("Off");
                }
            }
        }

        public double Cycles
        {
            get { return cycles; }
            set
            {
                if (cycles != value)
                {
                    cycles = value;
                    OnPropertyChanged("Cycles");
                }
            }
        }

        public bool IsAbsolute
        {
            get { return isAbsolute; }
            set
            {
                if (isAbsolute != value)
                {
                    isAbsolute = value;
                    OnPropertyChanged("IsAbsolute");
                }
            }
        }

        public AcwBeatCount BeatCount
        {
            get { return beatCount; }
            set
            {
                if (beatCount != value)
                {
                    beatCount = value;
                    OnPropertyChanged("BeatCount");
                }
            }
        }

        private string FormatValue(float propertyValue, bool propertyOff, string units)
        {
            if (!propertyOff)
            {
                // The format 0.# keeps at most one decimal and drops a trailing zero; for example,
                // 2 gives "2s" and 33.33 gives "33.3%". The decimal separator follows the current
                // culture.
                return string.Format("{0:0.#}", propertyValue) + units;
            }
            else
            {
                return OffParameterDisplay;
            }
        }

        protected void SetSpeed(float value, bool valueOff = false)
        {
            Speed = value;
            // The -1 check comes before the off flag, so a global value shows "Global" even when
            // it is flagged off.
            if (Speed == -1f)
            {
                SpeedDisplay = "Global";
            }
            else
            {
                SpeedDisplay = FormatValue(value, valueOff, "s");
            }
        }

        /// <summary>
        /// Set only through SetSpeed so that the value and its text stay in step; changing it
        /// raises no notification of its own.
        /// </summary>
        public float Speed { get; private set; }

        public string SpeedDisplay
        {
            get { return speedDisplay; }
            set
            {
                if (speedDisplay != value)
                {
                    speedDisplay = value;
                    OnPropertyChanged("SpeedDisplay");
                }
            }
        }

        protected void SetTempo(float value, bool valueOff = false)
        {
            Tempo = value;
            if (Tempo == -1f)
            {
                TempoDisplay = "Global";
            }
            else
            {
                // The unit has a leading space here, so 120 gives "120 BPM", while the seconds,
                // percent and degree units do not.
                TempoDisplay = FormatValue(value, valueOff, " BPM");
            }
        }

        public float Tempo { get; private set; }

        public string TempoDisplay
        {
            get { return tempoDisplay; }
            set
            {
                if (tempoDisplay != value)
                {
                    tempoDisplay = value;
                    OnPropertyChanged("TempoDisplay");
                }
            }
        }


        protected void SetSize(float value, bool valueOff = false)
        {
            // The range check runs only in debug builds; release builds accept any value.
            System.Diagnostics.Debug.Assert(value >= -1 && value <= 100, "Size out of range");

            Size = value;
            if (Size == -1f)
            {
                SizeDisplay = "Global";
            }      
            else
            {
                SizeDisplay = FormatValue(value, valueOff, "%");
            }
        }

        public float Size { get; private set; }

        public string SizeDisplay
        {
            get { return sizeDisplay; }
            set
            {
                if (sizeDisplay != value)
                {
                    sizeDisplay = value;
                    OnPropertyChanged("SizeDisplay");
                }
            }
        }

        /// <summary>
        /// Phase and spread are set together because a -1 phase decides the display of both.
        /// </summary>
        protected void SetFixturePhase(float value, int spread, bool valueOff = false)
        {
            FixturePhase = value;
            Spread = spread;
            if (FixturePhase == -1f)
            {
                FixturePhaseDisplay = "Global";
                SpreadDisplay = "Global";
            }
            else
            {
                FixturePhaseDisplay = FormatValue(value, valueOff, "°");
                // Spread uses the phase's off flag and has no unit; for example, 3 gives "3".
                SpreadDisplay = FormatValue(spread, valueOff, "");
            }
        }

        public float FixturePhase { get; private set; }

        public string FixturePhaseDisplay
        {
            get { return fixturePhaseDisplay; }
            set
            {
                if (fixturePhaseDisplay != value)
                {
                    fixturePhaseDisplay = value;
                    OnPropertyChanged("FixturePhaseDisplay");
                }
            }
        }

        /// <summary>
        /// Stored as a float even though SetFixturePhase takes an int.
        /// </summary>
        public float Spread { get; private set; }

        public string SpreadDisplay
        {
            get { return spreadDisplay; }
            set
            {
                if (spreadDisplay != value)
                {
                    spreadDisplay = value;
                    OnPropertyChanged("SpreadDisplay");
                }
            }
        }

        protected void SetPhaseOffset(float value, bool valueOff = false)
        {
            PhaseOffset = value;
            if (PhaseOffset == -1f)
            {
                PhaseOffsetDisplay = "Global";
            }
            else
            {
                // Phase offset uses the same degree unit as phase; for example, 90 gives "90°".
                PhaseOffsetDisplay = FormatValue(value, valueOff, "°");
            }
        }

        public float PhaseOffset { get; private set; }

        public string PhaseOffsetDisplay
        {
            get { return phaseOffsetDisplay; }
            set
            {
                if (phaseOffsetDisplay != value)
                {
                    phaseOffsetDisplay = value;
                    OnPropertyChanged("PhaseOffsetDisplay");
                }
            }
        }

        public bool Highlighted
        {
            get { return highlighted; }
            set
            {
                if (highlighted != value)
                {
                    highlighted = value;
                    OnPropertyChanged("Highlighted");
                }
            }
        }
    }
}
