/*
 * Serializable record that links a cue id and a control id to a list of fixture ids. It also holds
 * a flags enum naming the cue control properties. The list reference is stored as given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class CueControlLink : IExtensibleDataObject
    {
        private int cueId;
        private List<int> fixtureIds;
        private int controlId;

        public CueControlLink()
        {
        }

        public CueControlLink(int cueId, int controlId, List<int> fixtureIds)
        {
            CueId = cueId;
            FixtureIds = fixtureIds;
            ControlId = controlId;
        }

        [DataMember]
        public int CueId
        {
            get { return cueId; }
            set { cueId = value; }
        }

        [DataMember]
        public List<int> FixtureIds
        {
            get { return fixtureIds; }
            set { fixtureIds = value; }
        }

        [DataMember]
        public int ControlId
        {
            get { return controlId; }
            set { controlId = value; }
        }

        /// <summary>
        /// The flags combine bitwise: Value | Fade is 0x05, and All is 0x07, covering all three
        /// properties.
        /// </summary>
        [Flags]
        public enum AcwCueControlProperty
        {
            NoCueControProperty = 0x0,
            Value = 0x01,
            Delay = 0x02,
            Fade = 0x04,
            All = Value | Delay | Fade
        }

        #region IExtensibleDataObject Members

        /// <summary>
        /// Holds members that the data contract serializer reads but does not recognise, so they
        /// are written back when the object is serialized again.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }


}
