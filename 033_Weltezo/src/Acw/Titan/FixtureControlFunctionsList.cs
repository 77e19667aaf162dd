/*
 * Pairs a ControlId with the list of function descriptions for that control; Functions has no
 * initializer, so it stays null until assigned or deserialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract()]
    public class FixtureControlFunctionsList : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        [DataMember]
        public Int32 ControlId { get; set; }

        [DataMember()]
        public List<FixtureControlFunctionInformation> Functions { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
    }
}
