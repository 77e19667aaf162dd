/*
 * Shows a cue overlap value as a percentage string, or as "Global" when the cue takes it from a
 * global source. SetInfo stores -5 as the marker for the global case, and every FloatValue set
 * rebuilds DisplayValue before raising PropertyChanged.
 */
using Weltezo.Acw.Titan;
using Weltezo.Screens.Touch.Controls;

namespace Weltezo.Screens.Touch.ViewModels.Cue
{
    public class CueOverlapPropertyViewModel : CuePropertyViewModelBase
    {
        public CueOverlapPropertyViewModel(string units) : base(units)
        {
        }

        public override void SetInfo(PlaybackCuePropertyInformationBase Info)
        {
            base.SetInfo(Info);

            // Global sources store the -5 marker instead of reading a value, so the cast to the
            // float type is done only for non-global info.
            FloatValue = Info.Source.HasFlag(AcwControlSource.Global) ? -5.0f : ((PlaybackCueFloatPropertyInformation)Info).Value;
        }
        
        private float floatValue = -1.0f;
        public float FloatValue
        {
            get
            {
                return this.floatValue;
            }
            set
            {
                // No equality check: each set rebuilds the text and raises PropertyChanged.
                this.floatValue = value;
                this.UpdateDisplayValue();
                this.OnPropertyChanged("FloatValue");
            }
        }

        protected override void UpdateDisplayValue()
        {
            var Value = string.Empty;
            
            if (FloatValue == -5.0f)
            {
                Value = "Global";
            }
            else
            {
                // Fraction to percent: 0.25 shows as 25.
                Value = (FloatValue * 100.0f).ToString();
            }

            // With a palette shown, a name and no icon gives "Name [25]", an icon gives "[25]",
            // and neither gives just "25".
            if (this.ShowPalette)
            {
                if ((!(string.IsNullOrEmpty(this.PaletteName))) && (this.IconSource == null))
                {
                    this.DisplayValue = string.Format("{0} [{1}]", this.PaletteName, Value);
                }
                else
                {
                    if (this.IconSource != null)
                    {
                        this.DisplayValue = string.Format("[{0}]", Value);
                    }
                    else
                    {
                        this.DisplayValue = Value;
                    }
                }
            }
            else
            {
                this.DisplayValue = Value;
            }
        }
    }
}
