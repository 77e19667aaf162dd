using Weltezo.Acw.Titan.RDM;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Rdm
{
    /// <summary>
    /// Information indicating an RDM device's state.
    /// </summary>
    public class RdmStateInfo : StateInfo
    {
        #region Private Vars

        private RdmDeviceInformation rdmInfo;
        private bool hasPersonality;
        private bool isPatched;
        private bool dmxAddressConflict;

        /// <summary>
        /// Defaults to true, so devices are offered for patching unless excluded.
        /// </summary>
        private bool includeInPatch = true;

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the info.
        /// </summary>
        /// <value>The info.</value>
        public RdmDeviceInformation RdmInfo
        {
            get { return rdmInfo; }
            set { rdmInfo = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has personality.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has personality; otherwise, <c>false</c>.
        /// </value>
        public bool HasPersonality
        {
            get { return hasPersonality; }
            set { hasPersonality = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is patched.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is patched; otherwise, <c>false</c>.
        /// </value>
        public bool IsPatched
        {
            get { return isPatched; }
            set { isPatched = value; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance should be included when we patch.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance should be included in the patch; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeInPatch
        {
            // The stored flag is only a user choice. The result is also false without a
            // personality or once patched. Setting true on an unpatched device without a
            // personality still reads false.
            get { return includeInPatch && HasPersonality && !IsPatched; }
            set { includeInPatch = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has DMX adress conflict.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has a DMX address conflict; otherwise, <c>false</c>.
        /// </value>
        public bool DmxAddressConflict
        {
            get { return dmxAddressConflict; }
            set { dmxAddressConflict = value; }
        }
        #endregion
    }
}
