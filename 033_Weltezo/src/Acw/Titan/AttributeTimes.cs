/*
 * Describes delay and fade timing for one control, or one record-mask group, of a fixture within a
 * playback cue, and is exchanged through data contract serialization. Each constructor picks the
 * target either by control id or by group, and the unused one keeps its default (ControlId -1,
 * Group unassigned). The Has/Is properties and ToString all read the Delay and Fade objects.
 * ToString turns them into short "D=…, F=…" text, and Clone gives a shallow copy.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AttributeTimes : IExtensibleDataObject
    {
        private AcwRecordMask group;
        private AcwControlSource delaySource;
        private AttributeTime delay;
        private AcwControlSource fadeSource;
        private AttributeTime fade;

        #region Constructors

        public AttributeTimes()
        {
        }

        /// <summary>
        /// Targets a control with no fixture, so FixtureId stays 0, which IsAllFixtures reads as
        /// all fixtures.
        /// </summary>
        public AttributeTimes(int playbackId, int cueId, int controlId)
        {
            this.PlaybackId = playbackId;
            this.CueId = cueId;
            this.ControlId = controlId;
        }

        /// <summary>
        /// The attribute id is stored in ControlId; there is no separate attribute field.
        /// </summary>
        public AttributeTimes(int playbackId, int cueId, int fixtureId, int attributeId)
        {
            this.PlaybackId = playbackId;
            this.CueId = cueId;
            this.FixtureId = fixtureId;
            this.ControlId = attributeId;
        }

        public AttributeTimes(AcwPlaybackIdPair programmer, int fixtureId, int controlId)
            : this(programmer.PlaybackId, programmer.CueId, fixtureId, controlId)
        {
        }

        public AttributeTimes(AcwPlaybackIdPair programmer, int fixtureId, AcwRecordMask group)
            : this(programmer.PlaybackId, programmer.CueId, fixtureId, group)
        {
        }

        /// <summary>
        /// Selects by group instead of control, so ControlId keeps its initial -1.
        /// </summary>
        public AttributeTimes(int playbackId, int cueId, int fixtureId, AcwRecordMask group)
        {
            this.PlaybackId = playbackId;
            this.CueId = cueId;
            this.FixtureId = fixtureId;
            this.Group = group;
        }

        #endregion


        #region Data Members

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public int FixtureId { get; set; }

        /// <summary>
        /// Starts at -1 so a group-targeted instance names no control. DataContractSerializer does
        /// not run field initializers when it creates objects, so after deserialization the value
        /// comes only from the serialized ControlId, or is 0 if that member is absent.
        /// </summary>
        private int controlId = -1;
        [DataMember]
        public int ControlId
        {
            get { return this.controlId; }
            set { this.controlId = value; }
        }

        [DataMember]
        public AcwRecordMask Group {
            get { return group; }
            set { group = value; }
        }

        [DataMember]
        public AcwControlSource DelaySource
        {
            get { return delaySource; }
            set { delaySource = value; }
        }

        [DataMember]
        public AttributeTime Delay
        {
            get { return delay; }
            set { delay = value; }
        }

        /// <summary>
        /// True when a Delay object exists and its time is anything but the not-used marker; an Off
        /// time still counts as present.
        /// </summary>
        public bool HasDelayTime
        {
            get { return Delay != null && Delay.Time != AcwTimeSpan.NotUsed; }
        }

        public bool IsDelayTimeOff
        {
            get { return Delay != null && Delay.Time == AcwTimeSpan.Off; }
        }

        [DataMember]
        public AcwControlSource FadeSource
        {
            get { return fadeSource; }
            set { fadeSource = value; }
        }

        [DataMember]
        public AttributeTime Fade
        {
            get { return fade; }
            set { fade = value; }
        }

        /// <summary>
        /// Same test as HasDelayTime, applied to Fade and compared against the AcwTimeUsage
        /// markers.
        /// </summary>
        public bool HasFadeTime
        {
            get { return Fade != null && Fade.Time != AcwTimeUsage.NotUsed; }
        }

        public bool IsFadeTimeOff
        {
            get { return Fade != null && Fade.Time == AcwTimeUsage.Off; }
        }

        /// <summary>
        /// True if either source carries the SourceProgrammer flag bit, whatever other flags are
        /// set; the two checks are independent, so one alone is enough.
        /// </summary>
        public bool InProgrammer
        {
            get
            {
                var inProgrammer = false;
                if ((this.FadeSource & AcwControlSource.SourceProgrammer) == AcwControlSource.SourceProgrammer)
                {
                    inProgrammer = true;
                }
                if ((this.DelaySource & AcwControlSource.SourceProgrammer) == AcwControlSource.SourceProgrammer)
                {
                    inProgrammer = true;
                }

                return inProgrammer;
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// A group selection is any mask other than None.
        /// </summary>
        public bool IsGroup()
        {
            return this.group != AcwRecordMask.None;
        }

        public bool IsAllFixtures()
        {
            return this.FixtureId == 0;
        }

        /// <summary>
        /// Writes D for Delay and F for Fade. With both set, both are printed when showUnset is
        /// true or when either one holds a value or Off; a value gets an "s" suffix. With only one
        /// set, that one is printed with no suffix. newline puts a line break between the parts
        /// instead of a comma, and pad adds spaces around "=" and after the comma. Example: pad and
        /// newline false, delay holding a value, fade Off gives "D=&lt;delay text&gt;s,F=&lt;fade
        /// text&gt;", where each text is that object's ToString(abbreviate).
        /// </summary>
        public string ToString(bool newline, bool pad, bool showUnset, bool abbreviate)
        {
            var result = "";
            // No timing at all yields an empty string rather than null.
            if (this.Delay == null && this.Fade == null)
            {
                return result;
            }
            if (this.Delay != null && this.Fade != null)
            {
                if (showUnset || this.Delay.Time.TimeType == AcwTimeUsage.Value || this.Delay.Time == AcwTimeUsage.Off || this.Fade.Time.TimeType == AcwTimeUsage.Value || this.Fade.Time == AcwTimeUsage.Off)
                {
                    result += "D" + (pad ? " = " : "=") + this.Delay.ToString(abbreviate) + (this.Delay.Time.TimeType == AcwTimeUsage.Value ? "s" : "");
                    result += (newline ? "\n" : "," + (pad ? " " : "")) + "F" + (pad ? " = " : "=") + this.Fade.ToString(abbreviate) + (this.Fade.Time.TimeType == AcwTimeUsage.Value ? "s" : "");
                }
                else
                {
                    if (this.Fade.Time.TimeType == AcwTimeUsage.Value)
                    {
                        result += "F" + (pad ? " = " : "=") + this.Fade.ToString(abbreviate) + (this.Fade.Time.TimeType == AcwTimeUsage.Value ? "s" : "");
                    }
                }
            }
            else
            {
                // Exactly one of Delay and Fade is null here, so the other one is printed.
                result += (this.Delay == null ? "F" + (pad ? " = " : "=") + this.Fade.ToString(abbreviate) : "D" + (pad ? " = " : "=") + this.Delay.ToString(abbreviate));
            }

            return result;
        }

        /// <summary>
        /// Padded, comma-separated, abbreviated, and showing unset times.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(false, true, true, true);
        }

        #endregion


        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData{get;set;}

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares the same Delay, Fade and ExtensionData
        /// objects, so a change made through one instance shows in both.
        /// </summary>
        public AttributeTimes Clone()
        {
            return (AttributeTimes)this.MemberwiseClone();
        }

        #endregion
    }
}
