namespace Weltezo.Titan.Controllers.Rdm
{
	using Weltezo.Acw.Titan.RDM;
	using Weltezo.Titan.Controllers.Info;

	/// <summary>
	/// Holds the discovery state of one RDM device, along with the flags used to decide whether it
	/// goes into the patch.
	/// </summary>
	public class RdmStateInfo : StateInfo
	{
		#region Private Members

		/// <summary>
		/// Private member to hold last received RDM Device information
		/// </summary>
		private RdmDeviceInformation rdmInfo;

		/// <summary>
		/// Private member to hold whether or not this device has a personality defined
		/// </summary>
		private bool hasPersonality;

		/// <summary>
		/// Private member to hold whether or not this is patched already
		/// </summary>
		private bool isPatched;

        /// <summary>
        /// Set when this device's DMX address clashes with another device's address.
        /// </summary>
        private bool dmxAddressConflict;

		private bool includeInPatch = true;

		#endregion Private Members

		#region Constructors

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets or sets the last received RDM Device information
		/// </summary>
		public RdmDeviceInformation RdmInfo
		{
			get { return this.rdmInfo;  }
			set { this.rdmInfo = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this discriminated device has a personality
		/// </summary>
		public bool HasPersonality
		{
			get { return this.hasPersonality; }
			set { this.hasPersonality = value;}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the state has any points in patch
		/// </summary>
		public bool IsPatched
		{
			get { return this.isPatched; }
			set { this.isPatched = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this state should be included in the patch
		/// </summary>
		public bool IncludeInPatch
		{
			// True only for a device that has a personality, is not already patched, and has not
			// been excluded through the setter.
			get { return includeInPatch && HasPersonality && !IsPatched; }
			set { includeInPatch = value; }
		}

		public bool DmxAddressConflict
		{
			get { return this.dmxAddressConflict; }
			set { this.dmxAddressConflict = value; }
		}
		
		#endregion Public Properties


	}
}
