namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Stores the state for a line of DMX.
    /// </summary>
    public class DmxLineStateInfo : StateInfo
    {
        /// <summary>
        /// The line of DMX.
        /// </summary>
        public int Line { get; set; }

        /// <summary>
        /// The data for the line of DMX.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
