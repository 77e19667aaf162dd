using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{    
    /// <summary>
    /// One function of a control: a value range from MinValue to MaxValue, with a name, a precision
    /// and display details.
    /// </summary>
    [DataContract]
    public class FixtureControlFunctionInformation : IExtensibleDataObject
    {
        #region Fields

        /// <summary>
        /// Control Id 
        /// </summary>
        private int id;

        /// <summary>
        /// Control Name
        /// </summary>
        private string name;

        /// <summary>
        /// Maximim value for the Function
        /// </summary>
        private float maxValue;

        /// <summary>
        /// Minimum value for the Function
        /// </summary>
        private float minValue;

        /// <summary>
        /// Value precision for the Fixture
        /// </summary>
        private float precision;

        /// <summary>
        /// Determines if the upper and lower ranges are inverted
        /// </summary>
        private bool invert;

        private String displayFormat; 

        private int swatchId;

        private ExtensionDataObject extensionDataField;
        #endregion

        #region Properties
        /// <summary>
        /// ControlId is stored apart from Id, and nothing in this class keeps the two in step.
        /// </summary>
        [DataMember]
        public int ControlId { get; set; }

        /// <summary>
        /// Control Id 
        /// </summary>
        [DataMember]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Control Name
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Name of the Legend search for 
        /// </summary>
        [DataMember]
        public string ConditionName { get; set; }

        /// <summary>
        /// Maximim value for the Function
        /// </summary>
        [DataMember]
        public float MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        /// <summary>
        /// Minimum value for the Function
        /// </summary>
        [DataMember]
        public float MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }

        /// <summary>
        /// Value precision for the Fixture
        /// </summary>
        [DataMember]
        public float Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        /// <summary>
        /// Determines if the upper and lower ranges are inverted
        /// </summary>
        [DataMember]
        public bool Invert
        {
            // Only stored here; nothing in this class swaps MinValue and MaxValue when it is set.
            get { return invert; }
            set { invert = value; }
        }

        [DataMember]
        public String DisplayFormat
        {
            get { return displayFormat; }
            set { displayFormat = value; }
        }

        [DataMember]
        public Int32 SwatchId
        {
            get { return swatchId; }
            set { swatchId = value; }
        }

        /// <summary>
        /// Exact float comparison. A function with MinValue and MaxValue both 0.5 has no range,
        /// while 0.5 and 0.50001 has one. A NaN bound also reports a range, since NaN never equals
        /// itself.
        /// </summary>
        public bool HasRange
        {
            get { return MinValue != MaxValue; }
        }

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
        #endregion
    }
}
