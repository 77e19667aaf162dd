/*
 * Serializable link from one cue and one control to a list of fixture ids, with a flags enum
 * naming which parts of a cue control (value, delay, fade) are concerned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class CueControlLink : IExtensibleDataObject
    {
        #region AcwCueControlProperty enum

        /// <summary>
        /// Flags, so parts combine bitwise: Value | Fade gives 5, and 0 means no property.
        /// </summary>
        [Flags]
        public enum AcwCueControlProperty
        {
            NoCueControProperty = 0,
            Value = 1,
            Delay = 2,
            Fade = 4
        };

        #endregion

        private int cueId;

        private List<int> fixtureIds;

        private int controlId;

        public CueControlLink() { }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes to that list show
        /// through FixtureIds.
        /// </summary>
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

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
