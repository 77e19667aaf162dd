namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Cue list wheel display.
    /// </summary>
    [Weltezo.Screens.Layout.LayoutControl("CueListWheelDisplay")]
    public class CueListWheelDisplay : SteppedPlaybackWheelDisplay
    {
        static CueListWheelDisplay()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CueListWheelDisplay), new System.Windows.FrameworkPropertyMetadata(typeof(CueListWheelDisplay)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Weltezo.Screens.Touch.Controls.CueListWheelDisplay"/> class.
        /// </summary>
        public CueListWheelDisplay()
            : base()
        {
            Title = "Connected Cue List";
        }

        /// <summary>
        /// Calculates the index of the start.
        /// </summary>
        /// <returns>The start index.</returns>
        /// <param name="availableRows">Available rows.</param>
        /// <param name="nextCueIndex">Next cue index.</param>
        /// <param name="liveCueIndex">Live cue index.</param>
        protected override int CalculateStartIndex(int availableRows, int nextCueIndex, int liveCueIndex)
        {
            var result = base.CalculateStartIndex(availableRows, nextCueIndex, liveCueIndex);
            // With a negative next index, the base result is returned unchanged.
            if (nextCueIndex >= 0)
            {
                // When the next cue is on or past the last row, scroll so that it sits on the
                // second-last row. With 5 rows, start 0 and next 6, the start becomes 3, showing
                // rows 3 to 7 with 6 fourth.
                if (nextCueIndex - result >= availableRows - 1)
                {
                    result = nextCueIndex - availableRows + 2;
                }
                else if (nextCueIndex - result < 1)
                {
                    // When the next cue is on or above the first row, scroll so that one row shows
                    // above it.
                    result = nextCueIndex - 1;
                }
            }
            return result;
        }
    }
}
