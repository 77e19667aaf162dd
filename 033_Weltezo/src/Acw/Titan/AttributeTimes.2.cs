using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Structure representing the attribute times assigned to a sepcific attribute (or the states)
    /// for a fixture
    /// </summary>
    [DataContract]
    public class AttributeTimes : IExtensibleDataObject
    {
        #region Construction

        /// <summary>
        /// Default constructor
        /// </summary>
        public AttributeTimes() { }

        /// <summary>
        /// Constructor taking the some of the easier to the find id's for attributes
        /// </summary>
        public AttributeTimes(int playbackId, int cueId, int controlId)
        {
            // FixtureId stays 0 here, which IsAllFixtures() treats as all fixtures.
            PlaybackId = playbackId;
            CueId = cueId;
            ControlId = controlId;
        }

        /// <summary>
        /// Standard Constructor versions that explicitly creates earcha  element
        /// </summary>
        /// <param name="playbackId"></param>
        /// <param name="cueId"></param>
        /// <param name="fixtureId"></param>
        /// <param name="attributeId"></param>
        public AttributeTimes(int playbackId, int cueId, int fixtureId, int attributeId)
        {
            PlaybackId = playbackId;
            CueId = cueId;
            FixtureId = fixtureId;
            // The attribute id is stored as ControlId.
            ControlId = attributeId;
        }

        /// <summary>
        /// Constructor taking an Acw Playback Cue Id pair
        /// </summary>
        /// <param name="programmer"></param>
        /// <param name="fixtureId"></param>
        /// <param name="controlId"></param>
        public AttributeTimes(AcwPlaybackIdPair programmer, int fixtureId, int controlId) : this(programmer.PlaybackId, programmer.CueId, fixtureId, controlId)
        {
        }

        /// <summary>
        /// Constructor taking an Acw Playback Cue Id pair
        /// </summary>
        /// <param name="programmer"></param>
        /// <param name="fixtureId"></param>
        /// <param name="group"></param>
        public AttributeTimes(AcwPlaybackIdPair programmer, int fixtureId, AcwRecordMask group) : this(programmer.PlaybackId, programmer.CueId, fixtureId, group)
        {
        }

        /// <summary>
        /// Constructor taking the some of the easier to the find id's for attributes
        /// </summary>
        public AttributeTimes(int playbackId, int cueId, int fixtureId, AcwRecordMask group)
        {
            // ControlId keeps its -1 default here. The group identifies the attributes instead.
            PlaybackId = playbackId;
            CueId = cueId;
            FixtureId = fixtureId;
            Group = group;
        }

        #endregion

        /// <summary>
        /// Backing store to represent the Playback Id of the intended related
        /// attribute value
        /// </summary>
        [DataMember]
        public int PlaybackId { get; set; }

        /// <summary>
        /// Backing store to represent the Cue Id of the intended related
        /// attribute value
        /// </summary>
        [DataMember]
        public int CueId { get; set; }
        
        /// <summary>
        /// Backing store to represent the Fixture Id of the intended related
        /// attribute value
        /// </summary>
        [DataMember]
        public int FixtureId { get; set; }

        /// <summary>
        /// Backing store to represent the Local or Global Attribute Id of the intended related
        /// attribute value
        /// </summary>
        private int controlId = -1;

        /// <summary>
        /// DataContractSerializer does not run field initializers. If the data has no ControlId, a
        /// deserialized instance therefore holds 0, not -1.
        /// </summary>
        [DataMember]
        public int ControlId
        {
            get { return controlId; }
            set { controlId = value; }
        }


        /// <summary>
        /// Backing store representing the Group that the attribute is associated with (if one is used)
        /// </summary>
        private AcwRecordMask group;

        /// <summary>
        /// Gets the Group that the Attribute Value is associated with
        /// </summary>
        /// <remarks>
        /// Note this routine will not create a <see cref="Group"/>
        /// </remarks>
        [DataMember]
        public AcwRecordMask Group { get { return group; } set { group = value; } }

        /// <summary>
        /// Source where Delay Time value came from
        /// </summary>
        private AcwControlSource delaySource;

        /// <summary>
        /// Source where Delay Value came from
        /// </summary>
        [DataMember]
        public AcwControlSource DelaySource { get { return delaySource; } set { delaySource = value; } }

        /// <summary>
        /// Backing store for the <see cref="Delay"/>
        /// </summary>
        private AttributeTime delay;

        /// <summary>
        /// Gets the Delay Attribute Time
        /// </summary>
        [DataMember]
        public AttributeTime Delay { get { return delay; } set { delay = value; } }

        /// <summary>
        /// Convenience Propery that determines if
        /// <see cref="Delay"/> has has a definite value
        /// </summary>
        public bool HasDelayTime
        {
            // A null Delay counts as having no delay time.
            get { return delay != null && delay.Time != AcwTimeSpan.NotUsed; }
        }

        /// <summary>
        /// Convenience Propery that determines if
        /// <see cref="Delay"/> is Off
        /// </summary>
        public bool IsDelayTimeOff
        {
            get { return delay != null && delay.Time == AcwTimeSpan.Off; }
        }

        /// <summary>
        /// Source where Fade Time value came from
        /// </summary>
        private AcwControlSource fadeSource;

        /// <summary>
        /// Source where Time Value came from
        /// </summary>
        [DataMember]
        public AcwControlSource FadeSource { get { return fadeSource; } set { fadeSource = value; } }

        /// <summary>
        /// Backing store for the <see cref="Fade"/>
        /// </summary>
        private AttributeTime fade;

        /// <summary>
        /// Gets the Fade Attribute Time
        /// </summary>
        [DataMember]
        public AttributeTime Fade { get { return fade; } set { fade = value; } }

        /// <summary>
        /// Convenience Propery that determines if
        /// <see cref="Fade"/> has has a definite value
        /// </summary>
        public bool HasFadeTime {
            // A null Fade counts as having no fade time.
            get { return fade != null && fade.Time != (AcwTimeSpan)AcwTimeUsage.NotUsed; }
        }

        /// <summary>
        /// Convenience Propery that determines if
        /// <see cref="Fade"/> is Off
        /// </summary>
        public bool IsFadeTimeOff
        {
            get { return fade != null && fade.Time == (AcwTimeSpan)AcwTimeUsage.Off; }
        }

        /// <summary>
        /// Determines if any of the values have intersected with the programmer
        /// </summary>
        public bool InProgrammer
        {
            // The result is true when either the fade source or the delay source carries the
            // SourceProgrammer flag.
            get
            {
                // assume false
                var forProgrammer = false;

                // Check Fade Source
                if ((FadeSource & AcwControlSource.SourceProgrammer) == AcwControlSource.SourceProgrammer)
                    forProgrammer = true;

                // Check Delay Source
                if ((DelaySource & AcwControlSource.SourceProgrammer) == AcwControlSource.SourceProgrammer)
                    forProgrammer = true;

                // answer
                return forProgrammer;
            }
        }

        /// <summary>
        /// Checks if the group mask is defined
        /// </summary>
        /// <returns></returns>
        public bool IsGroup()
        {
            // Only a mask different from AcwRecordMask.Empty counts as a group.
            return group != AcwRecordMask.Empty;
        }

        /// <summary>
        /// Helper method that will indicate if all fixptures are selected
        /// </summary>
        /// <returns></returns>
        public bool IsAllFixtures()
        {
            // zero indicates all fixtures
            return FixtureId == 0;
        }

        /// <summary>
        /// Overridden ToString method, supports multiple options to control the formatting
        /// of the resulting string. Obviously this normally should be used for NoGroup Time Values
        /// </summary>
        /// <param name="newline">Indicates if a newline should be inserted between the values</param>
        /// <param name="pad">Indicates if padding should surround the "=" sign</param>
        /// <param name="showUnset">Indicates if unset attributes should be shown</param>
        /// <param name="abbreviate">Indicates if abbreviated text is prefered</param>
        /// <returns></returns>
        public string ToString(bool newline, bool pad, bool showUnset, bool abbreviate)
        {
            // When both times are null the result is an empty string.
            var output = "";
            if (Delay == null && Fade == null)
                return output;


            // When both times exist, Delay always comes first, then a newline or a comma, then
            // Fade. With pad on and newline off the parts join as "D = ...s, F = ...s".
            if (Delay != null && Fade != null)
            {
                // show both if asked to, or if either time has a value or is off
                if (showUnset
                    || Delay.Time.TimeType == AcwTimeUsage.Value || Delay.Time == (AcwTimeSpan)AcwTimeUsage.Off
                    || Fade.Time.TimeType == AcwTimeUsage.Value || Fade.Time == (AcwTimeSpan)AcwTimeUsage.Off)
                {
                    // add Delay
                    output += "D" + (pad ? " = " : "=") + Delay.ToString(abbreviate);
                    // The "s" suffix is added only to numeric times, never to the Off, On, "*" or
                    // Global text.
                    if (Delay.Time.TimeType == AcwTimeUsage.Value)
                        output += "s";

                    // add Newline
                    output += (newline ? "\n" : ("," + (pad ? " " : "")));

                    // add fade
                    output += "F" + (pad ? " = " : "=") + Fade.ToString(abbreviate);
                    if (Fade.Time.TimeType == AcwTimeUsage.Value)
                        output += "s";
                }
                else
                {
                    // Add just the abbreviated fade
                    if (Fade.Time.TimeType == AcwTimeUsage.Value)
                    {
                        output += "F" + (pad ? " = " : "=") + Fade.ToString(abbreviate);
                        if (Fade.Time.TimeType == AcwTimeUsage.Value)
                            output += "s";
                    }
                }

            }
            else
            {
                // With only one time present, it is shown whatever showUnset says, and it gets no
                // "s" suffix.
                output += (Delay == null ? "F" + (pad ? " = " : "=") + Fade.ToString(abbreviate)
                                         : "D" + (pad ? " = " : "=") + Delay.ToString(abbreviate));
            }

            return output;
        }

        /// <summary>
        /// Override of ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The defaults are no newline, padding around "=", unset times shown, and abbreviated
            // text, so a global time prints as "Glb".
            return ToString(false, true, true, true);
        }

        /// <summary>
        /// Default Implementation Provided to support WCF IExtensibleDataObject
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        public AttributeTimes Clone()
        {
            // This is a shallow copy. The clone and the original share the same Delay, Fade and
            // ExtensionData objects.
            return (AttributeTimes) MemberwiseClone();
        }
    }
}
