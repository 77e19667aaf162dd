using System;

using Weltezo.Acw.Titan;



namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Defines a structure that holds data about a playback level changed event.
    /// </summary>
    public class PlaybackLevelChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are fixed when the event is created, though the setters stay public.
        /// </summary>
        public PlaybackLevelChangedEventArgs(AcwOutputStream stream, float level)
        {
            Stream = stream;
            Level = level;
        }
        public AcwOutputStream Stream { get; set; }
        public float Level { get; set; }
    }
}
