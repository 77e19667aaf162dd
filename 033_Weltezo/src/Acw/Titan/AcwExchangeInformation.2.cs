/*
 * Carries the data for a fixture exchange as data-contract types. AcwFixtureExchangeInformation
 * gathers name information, a list of mapped controls and two int-keyed dictionaries of control
 * descriptions. Each AcwExchangeControlInformation carries a name, a list of DMX offsets and a
 * list of functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AcwFixtureExchangeInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Objects built with new start with an empty list. The serializer does not run field
        /// initialisers when deserialising, so a stream without MappedControls leaves this null.
        /// </summary>
        private List<AcwExchangeMappedControlBase> mappedControls = new List<AcwExchangeMappedControlBase>();
        private AcwExchangeNameInformation nameInformation;
        private ExtensionDataObject extensionDataField;

        [DataMember]
        public AcwExchangeNameInformation NameInformation
        {
            get
            {
                return nameInformation;
            }
            set
            {
                nameInformation = value;
            }
        }

        [DataMember]
        public List<AcwExchangeMappedControlBase> MappedControls
        {
            get
            {
                return mappedControls;
            }
            set
            {
                mappedControls = value;
            }
        }

        /// <summary>
        /// The class never initialises either dictionary, so both stay null until they are assigned
        /// or deserialised.
        /// </summary>
        [DataMember]
        public Dictionary<int, AcwExchangeControlInformation> SourceFixtureControls { get; set; }

        [DataMember]
        public Dictionary<int, AcwExchangeControlInformation> DestinationFixtureControls { get; set; }

        #region IExtensibleDataObject Members

        /// <summary>
        /// Holds members found in the stream but not declared here, so they are written out again
        /// on the next serialisation rather than dropped.
        /// </summary>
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

        /// <summary>
        /// This is a DataMember like the rest, so the flag is saved and restored along with the
        /// data.
        /// </summary>
        [DataMember]
        public bool UnsavedChanges { get; set; }

    }

    [DataContract]
    public class AcwExchangeControlInformation
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<int> DmxOffset { get; set; }

        [DataMember]
        public List<FixtureControlFunctionInformation> Functions { get;set; }
    }
}
