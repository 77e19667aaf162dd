/*
 * Describes one media bank by name and its files as a COM-visible data contract, keeping unknown
 * serialized members in ExtensionData.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai
{
    [DataContract]
    [ComVisible(true)]
    [Guid("A6E290C6-7E26-450F-A7EC-41E9B6E33E62")]
    public class MediaServerBankInformation : IExtensibleDataObject
    {
        #region Generated Properties description="MediaServerBankInformation"

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Typed as IEnumerable, so an assigned lazy sequence is enumerated again on each read and
        /// on serialization; null when absent from incoming data.
        /// </summary>
        [DataMember]
        public IEnumerable<MediaServerFileInformation> Files { get; set; }

        #endregion
        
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
