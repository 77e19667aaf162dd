namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.General.WpfControlLibrary;

    /// <summary>
    /// One DMX line in the patch screen's line list (-2 is all lines, -1 the unpatched and parked
    /// fixtures): how many of its channels are used, and whether it has no fixture that passes
    /// the type filter.
    /// </summary>
    public class FixturesOnLineViewModel : ViewModelBase
    {
        private int channelCount;
        private bool isEmpty = true;

        public FixturesOnLineViewModel(int dmxLine)
        {
            DmxLine = dmxLine;
        }

        public int DmxLine { get; }

        public int ChannelCount
        {
            get { return channelCount; }
            set
            {
                if (channelCount != value)
                {
                    channelCount = value;
                    OnPropertyChanged(nameof(ChannelCount));
                }
            }
        }

        public bool IsEmpty
        {
            get { return isEmpty; }
            set
            {
                if (isEmpty != value)
                {
                    isEmpty = value;
                    OnPropertyChanged(nameof(IsEmpty));
                }
            }
        }
    }
}
