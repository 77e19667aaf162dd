using Weltezo.Acw;
using System;
namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Capture both a Global time stamp (represented by a <see langword="TimeSpan"/>) for the time an interaction takes place, and a time code based time stamp.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public struct ObvolinTimeStamp
    {
        /// <summary>
        /// This time span represents a time stamp based on a time code engine.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        readonly TimeSpan timecodeTimeStamp;

        /// <summary>
        /// This time span represents a global time stamp, based on the time since the processing engine started.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        readonly TimeSpan globalTimeStamp;

        /// <summary>
        /// this is a zero or one based time code Id. 0 indicates it is the global timestamp to be used, and thus this time span is not used, other than it's default value in the most likely situation it has no value applied.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        readonly int timecodeId;

        /// <summary>
        /// Creates a basic <see langword="ObvolinTimeStamp"/>
        /// </summary>
        /// <param name="globalTimeStamp">This time span represents a global time stamp, based on the time since the processing engine started.</param>
        public ObvolinTimeStamp(TimeSpan globalTimeStamp)
        {
            // A timecode id of 0 makes TimeStamp return the global value, so the timecode value is
            // zeroed here and never read.
            this.globalTimeStamp = globalTimeStamp;
            this.timecodeId = 0;
            this.timecodeTimeStamp = TimeSpan.Zero;
        }

        /// <summary>
        /// Creates an <see langword="ObvolinTimeStamp"/> that should be used when a timecode source is applied.
        /// </summary>
        /// <param name="globalTimeStamp">This time span represents a global time stamp, based on the time since the processing engine started.</param>
        /// <param name="timecodeTimeStamp">This time span represents a time stamp based on a time code engine.</param>
        /// <param name="timecodeId">this is a zero or one based time code Id. 0 indicates it is the global timestamp to be used, and thus this time span is not used, other than it's default value in the most likely situation it has no value applied.</param>
        public ObvolinTimeStamp(TimeSpan globalTimeStamp, TimeSpan timecodeTimeStamp, int timecodeId)
        {
            // Any non-zero timecodeId makes TimeStamp return timecodeTimeStamp instead of
            // globalTimeStamp.
            this.globalTimeStamp = globalTimeStamp;
            this.timecodeId = timecodeId;
            this.timecodeTimeStamp = timecodeTimeStamp;
        }

        /// <summary>
        /// Get a time stamp based on the time code source
        /// </summary>
        public TimeSpan TimecodeTimeStamp
        {
            get {
                return this.timecodeTimeStamp;
            }
        }
        /// <summary>
        /// Gets the global time stamp, based on a time span.
        /// </summary>
        public TimeSpan GlobalTimeStamp
        {
            get {
                return this.globalTimeStamp;
            }
        }

        /// <summary>
        /// Gets the time code Id that should be considered when creating the time stamp. 0 is zero based, and represents the global timestamp. 1 one based, and represents the timecode timestamp.
        /// </summary>
        public int TimecodeId
        {
            get
            {
                return timecodeId;
            }
        }

        /// <summary>
        /// Gets the <see langword="TimeSpan"/> desired, depending on the value of <see cref="TimecodeId"/>
        /// </summary>
        /// <value>The time code time stamp or, if the timecode Id is 0 the Global timestamp.</value>
        public TimeSpan TimeStamp
        {
            get
            {
                // Only 0 selects the global stamp. Every other id, negative values included,
                // selects the timecode stamp. For example, global 00:01:00 with timecode 00:00:05
                // and id 2 gives 00:00:05.
                if (TimecodeId == 0)
                {
                    return this.GlobalTimeStamp;
                }
                else
                {
                    return this.TimecodeTimeStamp;
                }
            }
        }

        /// <summary>
        /// Clone the the existing ObvolinTimeSamp.
        /// </summary>
        /// <param name="source">The source ObvolinTimeStamp to clone.</param>
        public static ObvolinTimeStamp Clone(ObvolinTimeStamp source)
        {
            // Because this is a struct, plain assignment already copies it. This overload just
            // builds the copy through the full constructor.
            return new ObvolinTimeStamp(source.GlobalTimeStamp, source.TimecodeTimeStamp, source.TimecodeId);
        }

        /// <summary>
        /// Clone the existing <see langword="ObvolinTimeStamp"/>, but replace the timecode Id with a new on.
        /// </summary>
        /// <param name="source">The source <see  cref="ObvolinTimeStamp" /> to clone.</param>
        /// <param name="newTimecodeId">The new timecode Id to use.</param>
        public static ObvolinTimeStamp Clone(ObvolinTimeStamp source, int newTimecodeId)
        {
            // Both stored times are kept and only the id changes, so switching to 0 or away from 0
            // changes which stamp TimeStamp returns.
            return new ObvolinTimeStamp(source.GlobalTimeStamp, source.TimecodeTimeStamp, newTimecodeId);
        }
    }
}
