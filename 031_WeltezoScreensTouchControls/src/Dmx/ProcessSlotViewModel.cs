namespace Weltezo.Screens.Touch.Controls.Dmx
{
    using Weltezo.Acw.Titan;
    using Weltezo.General.WpfControlLibrary;

    /// <summary>
    /// One processing slot of a TitanNet node: the DMX line it renders, or none.
    /// </summary>
    public class ProcessSlotViewModel : ViewModelBase
    {
        private AcwLineInformation lineInfo;

        public AcwLineInformation LineInfo
        {
            get { return lineInfo; }
            private set
            {
                if (lineInfo != value)
                {
                    lineInfo = value;
                    OnPropertyChanged(nameof(LineInfo));
                }
            }
        }

        public void SetLineInfo(AcwLineInformation line)
        {
            LineInfo = line;
        }

        public void ClearLine()
        {
            LineInfo = null;
        }
    }
}
