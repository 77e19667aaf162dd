/*
 * Serializable state of one timecode source: id, frame rate, current and start times, run flags,
 * source type and port, with TimecodeTime views built from the times.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TimecodeInformation : IExtensibleDataObject
    {
        /// <summary>
        /// A new object starts at Fps100 and running. IsStopped is a separate flag left false, and
        /// deserialized objects skip this constructor.
        /// </summary>
        public TimecodeInformation()
        {
            FrameRate = AcwFrameRate.Fps100;
            IsRunning = true;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public AcwFrameRate FrameRate { get; set; }

        [DataMember]
        public TimeSpan CurrentTime { get; set; }

        /// <summary>
        /// Not a data member. Each read builds a new TimecodeTime from the current time and frame
        /// rate, so it follows later changes to either.
        /// </summary>
        public TimecodeTime TimecodeTime
        {
            get
            {
                return new TimecodeTime( CurrentTime, FrameRate );
            }
        }

        [DataMember]
        public TimeSpan StartTime { get; set; }

        public TimecodeTime StartTimecode
        {
            get
            {
                return new TimecodeTime( StartTime, FrameRate );
            }
        }

        [DataMember]
        public bool IsRunning { get; set; }

        [DataMember]
        public bool IsStopped { get; set; }

        [DataMember]
        public AcwTimecodeSource Type { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public bool IsControlAllowed { get; set; }

        #region Static methods
        
        /// <summary>
        /// True when the id lies between the Master and Alternate3 clock values, with both ends
        /// included.
        /// </summary>
        public static bool IsTimecodeGlobal( int timecodeId )
        {
            return ( timecodeId >= (int)AcwTimecodeClock.Master && timecodeId <= (int)AcwTimecodeClock.Alternate3 );
        }

        #endregion

        #region IExtensibleDataObject Members

        /// <summary>
        /// Implemented explicitly, so it is reachable only through the IExtensibleDataObject
        /// interface.
        /// </summary>
        ExtensionDataObject IExtensibleDataObject.ExtensionData { get; set; }

        #endregion
    }
}
