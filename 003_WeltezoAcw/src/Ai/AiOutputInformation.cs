/*
 * Describes an output by name and pixel resolution as a COM-visible data contract that carries
 * unrecognised serialized members through ExtensionData.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai
{
    [DataContract]
    [ComVisible(true)]
    [Guid("9435BAB0-8945-4A76-B4B0-AC6BC23D3708")]
    public class AiOutputInformation : IExtensibleDataObject
    {
        #region Generated Properties description="AiOutputInformation"

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Width and height are plain ints with no range check, so zero or negative values pass
        /// through.
        /// </summary>
        [DataMember]
        public int ResolutionX { get; set; }

        [DataMember]
        public int ResolutionY { get; set; }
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
