/*
 * Describes a media server as a COM-visible data contract: id, name, disk size and occupied space,
 * library path, its banks and an AddBanks flag. Copy overwrites this instance's values from
 * another instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai
{
    [DataContract]
    [ComVisible(true)]
    [Guid("2E42984A-1398-4AF3-BEC9-F189E3E0D33F")]
    public class MediaServerInformation : IExtensibleDataObject
    {
		#region Generated Properties description="MediaServerInformation"

		[DataMember]
            public string Id { get; set; }

            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public UInt64 DiskSize { get; set; }

            /// <summary>
            /// Both sizes are unsigned, and nothing here checks that OccupiedSpace is at most
            /// DiskSize.
            /// </summary>
            [DataMember]
            public UInt64 OccupiedSpace { get; set; }

            [DataMember]
            public string LibraryPath { get; set; }

            [DataMember]
            public IEnumerable<MediaServerBankInformation> Banks { get; set; }

			[DataMember]
			public bool AddBanks { get;  set; } 

		#endregion

		/// <summary>
		/// Copies every value except AddBanks and ExtensionData. Banks is assigned by reference, so
		/// both objects share one sequence. A null source throws NullReferenceException.
		/// </summary>
		public void Copy(MediaServerInformation source)
			{
				this.Id = source.Id;
				this.Name = source.Name;
				this.DiskSize = source.DiskSize;
				this.OccupiedSpace = source.OccupiedSpace;
				this.LibraryPath = source.LibraryPath;
				this.Banks = source.Banks;
			}


        #region IExtensibleDataObject Members
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }

            set
            {
                extensionDataField = value;
            }
        }
        #endregion
    }
}
