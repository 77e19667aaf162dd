namespace Weltezo.Acw.Titan {
    using System;

	/// <summary>
	/// Args to be transmitted when a Physical Information change is made
	/// </summary>
    public class PhysicalInformationUpdatedEventArgs : EventArgs {
        
		/// <summary>
		/// Constructor
		/// </summary>
        public PhysicalInformationUpdatedEventArgs(int elementId, string elementType, PhysicalInformationChangeType changeType, AcwClientId clientId) {
			// The values are stored exactly as given, with no checks, so Type may be null and Id
			// is not validated.
			Id = elementId;
			Type = elementType;
            this.ChangeType = changeType;
			ClientId = clientId;
        }

		/// <summary>
		/// Id of element that changed.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Type is the element's type id, such as a box or fixture ItemTypeId string.
		/// </summary>
		public string Type { get; set; }

        public PhysicalInformationChangeType ChangeType { get; set; }

		/// <summary>
		/// ClientId tells listeners which client made the change.
		/// </summary>
		public AcwClientId ClientId { get; set; }

      }
}
