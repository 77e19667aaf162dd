namespace Weltezo.Titan.Controllers.Exceptions
{
    /// <summary>
    /// Indicates that the patch exchange has returned an address in use message, but we are not sure (because 
    /// the state machine has not been updated) if this is for a personality update, or a fixture type address 
    /// patch.
    /// </summary>
    public class ObvolinExchangeAddressInUseException : Weltezo.Menus.ObvolinMenuErrorBaseException
    {
        /// <summary>
        /// Initialises a new instance to throw an address in use exception for a personality update.
        /// </summary>
        /// <param name="isPersonalityUpdate">If this is a personality update with address in use (when attempting 
        /// to change the Mode of a fixture).</param>
        public ObvolinExchangeAddressInUseException(bool isPersonalityUpdate)
        {
            // The flag is stored in Exception.Data, not a property, so handlers must read the
            // "IsPersonalityUpdate" key and cast it back to bool.
            this.Data[ "IsPersonalityUpdate" ] = isPersonalityUpdate;
        }
    }
}
