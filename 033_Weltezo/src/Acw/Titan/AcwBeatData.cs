/*
 * Holds one beat event as a data contract: a beat number, a beat type and a timestamp. The type is
 * serialized as a plain integer and turned back into the enum when read.
 */
using System;
using LXProtocols.TCNet;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AcwBeatData
    {
        public AcwBeatData(ushort beatNumber, BeatTypes beatType, TimeSpan beatTimeStamp)
        {
            this.BeatNumber = beatNumber;
            this.BeatType = beatType;
            this.BeatTimeStamp = beatTimeStamp;
        }

        [DataMember]
        public ushort BeatNumber { get; set; }

        /// <summary>
        /// Serialized in place of BeatType, which has no DataMember; the setter stores the enum's
        /// integer value here, and the getter parses it back, falling back to NO_TYPE if parsing
        /// fails.
        /// </summary>
        [DataMember]
        private int beatType { get; set; }

        public BeatTypes BeatType
        {
            get
            {
                BeatTypes result;
                if (!Enum.TryParse(beatType.ToString(), out result))
                {
                    result = BeatTypes.NO_TYPE;
                }

                return result;
            }

            set
            {
                beatType = (int)value;
            }
        }


        [DataMember]
        public TimeSpan BeatTimeStamp { get; set; }

    }


}
