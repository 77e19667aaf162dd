/*
 * Carries the data exchanged for one fixture mapping as a data contract: a name record, a list of
 * mapped controls, and two dictionaries of control descriptions keyed by an Int32, one for the
 * source fixture and one for the destination fixture. Each AcwExchangeControlInformation groups
 * one control's id, name, DmxOffset list and function list. ExtensionData keeps members the
 * contract does not know, so they survive a read and a later write.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

using Weltezo.General.Utilities;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AcwFixtureExchangeInformation : IExtensibleDataObject
    {
        private AcwExchangeNameInformation nameInformation;
        /// <summary>
        /// Starts as an empty list for objects built in code; DataContractSerializer does not run
        /// field initializers, so after deserialization it holds whatever the data supplied.
        /// </summary>
        private List<AcwExchangeMappedControlBase> mappedControls = new List<AcwExchangeMappedControlBase>();        

        private ExtensionDataObject extensionDataField;

        public AcwFixtureExchangeInformation()
        {
        }

        [DataMember]
        public AcwExchangeNameInformation NameInformation
        {
            get { return nameInformation; }
            set { nameInformation = value; }
        }

        [DataMember]
        public List<AcwExchangeMappedControlBase> MappedControls
        {
            get { return mappedControls; }
            set { mappedControls = value; }
        }        

        #region Desingerless Binding Helper Properties

        /// <summary>
        /// Both dictionaries start null and must be assigned before use.
        /// </summary>
        [DataMember]
        public Dictionary<Int32, AcwExchangeControlInformation> SourceFixtureControls { get; set; }

        [DataMember]
        public Dictionary<Int32, AcwExchangeControlInformation> DestinationFixtureControls { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember()]
        public bool UnsavedChanges { get; set; }
        #endregion
    }

    [DataContract]
    public class AcwExchangeControlInformation
    {
        [DataMember]
        public Int32 Id { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public List<int> DmxOffset { get; set; }

        [DataMember]
        public List<FixtureControlFunctionInformation> Functions { get; set; }
    }
}
