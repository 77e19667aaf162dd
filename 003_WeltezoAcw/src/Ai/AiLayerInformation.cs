/*
 * Carries a layer's DMX assignment as a COM-visible data contract with a fixed GUID, keeping
 * unknown serialized members in ExtensionData for round trips.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai
{
    [DataContract]
    [ComVisible(true)]
    [Guid("03F7B116-4EFF-4236-B54E-7F4EB1847661")]
    public class AiLayerInformation : IExtensibleDataObject
    {
        #region Generated Properties description="AiLayerInformation"

        [DataMember]
        public DmxAssignment DmxAssignment { get; set; }

        #endregion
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
    }
}
