namespace Weltezo.Titan.Controllers.Editor
{
    /// <summary>
    /// Control time attributes.
    /// </summary>
    public enum ControlTimes
    {
        /// <summary>
        /// No control timing is specified.
        /// </summary>
        None,
        /// <summary>
        /// Control delay time is the active timing.
        /// </summary>
        Delay,
        /// <summary>
        /// Control fade time is the active timing.
        /// </summary>
        Fade
    }
}
