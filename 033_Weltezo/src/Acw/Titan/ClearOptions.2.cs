/*
 * Bundles the settings for one clear request: which programmers, which fixture and control ids,
 * which parts through a record mask, a release override, a fade time, and flags for programmer cue
 * times and rate settings. The constructor fills in defaults, and ClearAll returns those defaults
 * aimed at one programmer pair.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class ClearOptions : IExtensibleDataObject
    {
        AcwReleaseOverride release;
        List<int> fixtureIds = new List<int>();
        List<int> controlIds = new List<int>();
        AcwRecordMask mask = AcwRecordMask.All;
        float fadeTime;
        bool clearProgrammerCueTimes;
        bool clearProgrammerRateSettings;
        ExtensionDataObject extensionDataField;

        /// <summary>
        /// Defaults are empty id lists, mask All and release None. Fade time is 0, and
        /// ClearAllProgrammers and both programmer flags are false.
        /// </summary>
        public ClearOptions()
        {
            FixtureIds = new List<int>();
            ControlIds = new List<int>();
            Mask = AcwRecordMask.All;
            Release = AcwReleaseOverride.None;
        }

        [DataMember]
        public bool ClearAllProgrammers { get; set; }

        [DataMember]
        public AcwProgrammerIdPair ProgrammerIds { get; set; }

        [DataMember]
        public List<int> FixtureIds
        {
            get { return fixtureIds; }
            set { fixtureIds = value; }
        }

        [DataMember]
        public List<int> ControlIds
        {
            get { return controlIds; }
            set { controlIds = value; }
        }

        [DataMember]
        public AcwRecordMask Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        [DataMember]
        public AcwReleaseOverride Release
        { 
            get { return release; }
            set { release = value; }
        }

        [DataMember]
        public float FadeTime
        {
            get { return fadeTime; }
            set { fadeTime = value; }
        }

        [DataMember]
        public bool ClearProgrammerCueTimes
        {
            get { return clearProgrammerCueTimes; }
            set { clearProgrammerCueTimes = value; }
        }

        [DataMember]
        public bool ClearProgrammerRateSettings
        {
            get { return clearProgrammerRateSettings; }
            set { clearProgrammerRateSettings = value; }
        }

        /// <summary>
        /// Only ProgrammerIds is set here; the rest, including mask All and the empty id lists,
        /// comes from the constructor, and ClearAllProgrammers stays false.
        /// </summary>
        public static ClearOptions ClearAll(AcwProgrammerIdPair ProgrammerIdPair)
        {
            return new ClearOptions() { ProgrammerIds = ProgrammerIdPair };
        }

		/// <summary>
		/// Holds members this contract does not declare, so they survive a round trip.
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
    }
}
