namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Key profile state.
    /// </summary>
    public class KeyProfileStateInfo : GenericEntityStateInfo
    {
        /// <summary>
        /// Information about the key profile this state represents.
        /// </summary>
        /// <value>The key profile information.</value>
        public KeyProfile Info
        {
            // Because of the "as" cast, this is null when nothing is set or the stored entity is
            // not a KeyProfile.
            get { return base.Info as KeyProfile; }
            set { base.Info = value; }
        }
    }
}
