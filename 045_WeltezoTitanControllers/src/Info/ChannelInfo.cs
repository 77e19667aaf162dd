
using LXProtocols.Acn.Rdm;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Holds information about a single channel
    /// </summary>
    public class ChannelInfo : StateInfo
    {
        /// <summary>
        /// This runs only when the state was shared, and it clears StateShared first so the reset
        /// applies once until state is shared again. Controls becomes null, so the next poll
        /// reallocates the array.
        /// </summary>
        protected override void ReInitialiseStateAccess()
        {
            StateShared = false;

            RDMDeviceInfo = null;
            RDMDeviceLabel = null;
            RDMSlotsDescription = null;

            DisplayName = "";
            Active = false;
            ChannelType = ChannelType.Single;
            Controls = null;
            ActiveControlCount = 0;
        }

        /// <summary>
        /// Gets or sets the RDM Device information (if any)
        /// </summary>
        public DeviceDescriptor RDMDeviceInfo;

        /// <summary>
        /// Gets or sets the RDM device label (if any)
        /// </summary>
        public string RDMDeviceLabel;

        /// <summary>
        /// Gets or sets the RDM device information slots description (if any)
        /// </summary>
        public string RDMSlotsDescription;

        /// <summary>
        /// Gets or sets the unique display name of this fader
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// Gets or sets a value indicating whether this channel is active
        /// </summary>
        public bool Active;

        /// <summary>
        /// Gets or sets the channel type
        /// </summary>
        public ChannelType ChannelType;

        /// <summary>
        /// Gets or sets the reference to the channel's controls
        /// </summary>
        public ControlInformationBag[] Controls;

        /// <summary>
        /// Gets or sets the count of active controls
        /// </summary>
        public int ActiveControlCount;
    }
}
