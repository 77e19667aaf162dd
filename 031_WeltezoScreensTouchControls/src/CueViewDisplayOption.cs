namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// This is the cueview specific vesion of the display options
    /// </summary>
    internal class CueViewDisplayOption : ChannelGridDisplayOptions
    {
        /// <summary>
        /// Make a default option
        /// </summary>
        public CueViewDisplayOption()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public CueViewDisplayOption(ChannelGridDisplayOptions viewProperties)
        {
            DelayTimeActive = viewProperties.DelayTimeActive;
            Style = viewProperties.Style;
            ViewPalettes = viewProperties.ViewPalettes;
            NumberStyle = viewProperties.NumberStyle;
            TimeCodeDisplayMode = viewProperties.TimeCodeDisplayMode;

            // ViewTracking exists only on cue view options, so it is copied only from one; from
            // any other grid's options it keeps its default.
            if (viewProperties is CueViewDisplayOption cueViewDisplayOption)
            {
                ViewTracking = cueViewDisplayOption.ViewTracking;
            }
        }

        /// <summary>
        /// False by default, including after copying from a plain channel grid.
        /// </summary>
        public bool ViewTracking { get; set; }
    }
}
