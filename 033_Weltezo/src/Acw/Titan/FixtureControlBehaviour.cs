/*
 * Holds one control's stored behaviour settings as a data contract; FixtureBehaviour keeps a list
 * of these. The names and types match the same-named members of FixtureControlInformation, which
 * also carries levels, times and playback state.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class FixtureControlBehaviour : IExtensibleDataObject
    {
        #region Fields  
      
        private int id;
        private string name;
        private AcwRecordMask group;
        private bool inverted;
        private bool frozen;
        private string curve;
        /// <summary>
        /// Plain floats with no range check; FixtureControlInformation.HasLimit treats a negative
        /// value as unset, and a new object holds 0 for both.
        /// </summary>
        private float upperLimit;
        private float lowerLimit;
        private float offset;

        private ExtensionDataObject extensionDataField;
        #endregion

        #region Properties        

        [DataMember]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }        

        [DataMember]
        public AcwRecordMask Group
        {
            get { return group; }
            set { this.group = value; }
        }

        [DataMember]
        public bool Inverted
        {
            get { return inverted; }
            set { inverted = value; }
        }

        [DataMember]
        public bool Frozen
        {
            get { return frozen; }
            set { frozen = value; }
        }

        [DataMember()]
        public String Curve
        {
            get { return curve; }
            set { curve = value; }
        }

        [DataMember()]
        public Single UpperLimit
        {
            get { return upperLimit; }
            set { upperLimit = value; }
        }

        [DataMember()]
        public Single LowerLimit
        {
            get { return lowerLimit; }
            set { lowerLimit = value; }
        }

        [DataMember()]
        public Single Offset
        {
            get { return offset; }
            set { offset = value; }
        }       

        /// <summary>
        /// Keeps unknown data members read during deserialization, so they are written out again.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        #endregion
    }
}
