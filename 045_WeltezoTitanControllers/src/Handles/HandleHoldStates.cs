namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Represents the user mode state of a handle.
    /// </summary>
    public enum HandleHoldStates
    {
        /// <summary>
        /// In this state a handle functiions normally and then reverts back to its original value.
        /// </summary>
        Normal,
        ///<summary>
        /// In this state a handle does not perform its hold functionality, instead it simulates a hold button press constantly.
        /// </summary>
        AlwaysHold,
        /// <summary>
        ///In this state a handle does not perform its hold functionality, instead it simulates performs an ordinary button press.
        /// </summary>
        NeverHold
    }
}
