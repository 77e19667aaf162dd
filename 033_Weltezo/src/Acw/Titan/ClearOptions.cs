/*
 * Data contract bundling the settings of a clear request: a programmer id pair or the
 * ClearAllProgrammers flag, fixture and control id lists, record and shape masks, a release
 * override, a fade time and two programmer flags. Defaults come from field initializers and the
 * constructor, and ClearAll builds an instance from those defaults with only the programmer pair
 * set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContractAttribute()]
    public class ClearOptions : IExtensibleDataObject
    {
        /// <summary>
        /// Field initializers run before this body, so the two lists they create are replaced here
        /// by fresh empty ones; Mask ends as All and Release as None. DataContractSerializer skips
        /// constructors and initializers, so a deserialized instance holds only what the data
        /// supplies.
        /// </summary>
        public ClearOptions()
        {
            // Assign Defaults
            FixtureIds = new List<int>();
            ControlIds = new List<int>();
            Mask = AcwRecordMask.All;
            Release = AcwReleaseOverride.None;
        }

        private AcwReleaseOverride release;
        private List<int> fixtureIds = new List<int>();
        private List<int> controlIds = new List<int>();
        private AcwRecordMask mask = AcwRecordMask.All;
        /// <summary>
        /// Gets All only through this initializer; the constructor leaves it alone.
        /// </summary>
        private AcwShapeType effectMask = AcwShapeType.All;

        [DataMemberAttribute()]
        public bool ClearAllProgrammers { get; set; }

        [DataMemberAttribute()]
        public AcwProgrammerIdPair ProgrammerIds { get; set; }    

        [DataMemberAttribute()]
        public List<int> FixtureIds
        {
            get => this.fixtureIds;
            set => this.fixtureIds = value;
        }

        [DataMemberAttribute()]
        public List<int> ControlIds
        {
            get => this.controlIds;
            set => this.controlIds = value;
        }

        [DataMemberAttribute()]
        public AcwRecordMask Mask
        {
            get => this.mask;
            set => this.mask = value;
        }

        [DataMemberAttribute()]
        public AcwShapeType EffectMask
        {
            get => this.effectMask;
            set => this.effectMask = value;
        }

        [DataMemberAttribute()]
        public AcwReleaseOverride Release
        {
            get => this.release;
            set => this.release = value;
        }

        [DataMemberAttribute()]
        public float FadeTime
        {
            get => this.fadeTime;
            set => this.fadeTime = value;
        }

        private float fadeTime;

        [DataMemberAttribute()]
        public bool ClearProgrammerCueTimes
        {
            get => this.clearProgrammerCueTimes;
            set => this.clearProgrammerCueTimes = value;
        }

        private bool clearProgrammerCueTimes;

        [DataMemberAttribute()]
        public bool ClearProgrammerRateSettings
        {
            get => this.clearProgrammerRateSettings;
            set => this.clearProgrammerRateSettings = value;
        }

        private bool clearProgrammerRateSettings;
        
        #region Static methods

        /// <summary>
        /// The result has empty fixture and control lists, Mask and EffectMask All, Release None,
        /// zero fade time and every flag false.
        /// </summary>
        public static ClearOptions ClearAll(AcwProgrammerIdPair ProgrammerIdPair)
        {
            return new ClearOptions
            {
                ProgrammerIds = ProgrammerIdPair
            };
        }

        #endregion
        
        #region IExtensibleDataObject

        /// <summary>
        /// Keeps members of incoming data that match no DataMember, so they survive being
        /// serialized again.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get => this.extensionDataField;
            set => this.extensionDataField = value;
        }

        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        #endregion
    }
}
