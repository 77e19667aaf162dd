/*
 * Shows a cue time property as text by formatting its AcwTimeSpan and, when a palette is shown,
 * adding the palette name or square brackets around it. SetInfo lets the base resolve the palette
 * and then takes the time from the info, and any change to TimeValue or TimeCodeDisplayMode
 * rebuilds DisplayValue.
 */
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls
{
    public class CueAcwTimePropertyViewModel : CuePropertyViewModelBase
    {
        public CueAcwTimePropertyViewModel(string units)
            :base(units)
        {
        }
        
        public override void SetInfo(PlaybackCuePropertyInformationBase Info)
        {
            base.SetInfo(Info);
            // An OverrideZero source flag shows Off whatever value is stored; otherwise the info
            // is cast to the time-property type, so any other info type throws
            // InvalidCastException.
            TimeValue = Info.Source.HasFlag(AcwControlSource.OverrideZero) ? AcwTimeSpan.Off : ((PlaybackCueTimePropertyInformation)Info).Value;
        }
        #region Time

        /// <summary>
        /// Holds NotUsed until SetInfo or a caller assigns a time; the setter rebuilds the text and
        /// notifies even when the value is unchanged.
        /// </summary>
        AcwTimeSpan time = AcwTimeUsage.NotUsed;
        public AcwTimeSpan TimeValue
        {
            get { return time; }
            set
            {
                time = value;
                UpdateDisplayValue();
                OnPropertyChanged("TimeValue");
            }
        }

        private bool timeCodeDisplayMode = false;
        public bool TimeCodeDisplayMode
        {
            get { return timeCodeDisplayMode; }
            set
            {
                // Only a real change of mode rebuilds the text, and no change notification is
                // raised for this property.
                if (this.timeCodeDisplayMode != value)
                {
                    timeCodeDisplayMode = value;
                    UpdateDisplayValue();
                }
            }
        }

        /// <summary>
        /// The three palette cases give, for a palette named "Wash" with no icon, "Wash [time]";
        /// with an icon, only "[time]"; with neither, the bare time, which is also what is shown
        /// when ShowPalette is false.
        /// </summary>
        protected override void UpdateDisplayValue()
        {
            if (ShowPalette)
            {
                if (!string.IsNullOrEmpty(PaletteName) && IconSource == null)
                {
                    DisplayValue = string.Format("{0} [{1}]", PaletteName, TimeValue.ToString(!TimeCodeDisplayMode, string.Empty));
                }
                else if (IconSource != null)
                {
                    DisplayValue = string.Format("[{0}]", TimeValue.ToString(!TimeCodeDisplayMode, string.Empty));
                }
                else
                {
                    DisplayValue = TimeValue.ToString(!TimeCodeDisplayMode, string.Empty);
                }
            }
            else
            {
                DisplayValue = TimeValue.ToString(!TimeCodeDisplayMode, string.Empty);
            }
        }
        #endregion

    }
}
